using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Principal;
using Ixtelin.Emily.Common;
using Ixtelin.UpdateManager;

namespace Ixtelin.UpdateManagerUI
{
    /// <summary>
    /// A launched program; ExitCode is 0 when it was not waited for.
    /// </summary>
    public class RzProcess
    {
        public int ExitCode { get; set; }
    }

    public static class Utilities
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The pipe on which this process's elevated Update Manager (started with -admin) runs the
        /// launches that need admin privileges.
        /// </summary>
        public static readonly string RUMNamedPipeName = "IxtelinUpdateManager." + Process.GetCurrentProcess().Id;

        /// <summary>
        /// The elevated Update Manager this process started on RUMNamedPipeName; null when it started none.
        /// </summary>
        public static Process AdminHelper { get; set; }

        public static bool IsAnAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static ProcessStartInfo MakeProcessStartInfo(string file, string args, string folder, bool admin)
        {
            return new ProcessStartInfo(file, args)
            {
                WorkingDirectory = folder,
                UseShellExecute = admin,
                Verb = admin ? "runas" : ""
            };
        }

        /// <summary>
        /// Starts file with args in folder and, if wait, waits for its exit code. When admin is
        /// asked for and this process is no administrator, the elevated Update Manager runs it, or,
        /// when this process started none, it is started elevated.
        /// </summary>
        public static RzProcess LaunchApp(string file, string args, string folder, bool admin, bool wait)
        {
            bool elevate = admin && !IsAnAdministrator();
            if (elevate && AdminHelper != null)
            {
                using (var pipe = new NamedPipeClientStream(".", RUMNamedPipeName, PipeDirection.InOut))
                {
                    pipe.Connect(30000);
                    var writer = new StreamWriter(pipe) { AutoFlush = true };
                    writer.WriteLine(file);
                    writer.WriteLine(args);
                    writer.WriteLine(folder);
                    writer.WriteLine(wait);
                    return new RzProcess { ExitCode = int.Parse(new StreamReader(pipe).ReadLine()) };
                }
            }
            var result = new RzProcess();
            using (Process process = Process.Start(MakeProcessStartInfo(file, args, folder, elevate)))
            {
                if (wait)
                {
                    process.WaitForExit();
                    result.ExitCode = process.ExitCode;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the launches sent to pipeName by LaunchApp, one at a time, until the process is ended.
        /// </summary>
        public static void ServeAdminLaunches(string pipeName)
        {
            var next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);
            while (true)
            {
                using (var pipe = next)
                {
                    pipe.WaitForConnection();
                    // The next instance listens before this one is closed, so a launch sent meanwhile waits for it.
                    next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);
                    var reader = new StreamReader(pipe);
                    int exitCode = -1;
                    try
                    {
                        exitCode = LaunchApp(reader.ReadLine(), reader.ReadLine(), reader.ReadLine(), false, bool.Parse(reader.ReadLine())).ExitCode;
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex);
                    }
                    new StreamWriter(pipe) { AutoFlush = true }.WriteLine(exitCode);
                }
            }
        }

        /// <summary>
        /// Restarts the machine through the OS's shutdown.exe.
        /// </summary>
        public static void RebootSystem(UpdateManager_Mode mode, CultureInfo culture)
        {
            _logger.Debug("{0}: mode {1}, culture {2}", MethodBase.GetCurrentMethod().Name, mode, culture);
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false });
        }

        public static Icon GetAssemblyIcon()
        {
            return Icon.ExtractAssociatedIcon(typeof(Utilities).Assembly.Location);
        }
    }
}
