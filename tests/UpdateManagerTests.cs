/*
 * Exercises the update manager end to end. Each test writes a JSON catalogue into a temp server
 * folder and starts a Python update server on it. The update client then checks for updates, so
 * they become the pending work list. Next, the test either launches the built updater as a child
 * process or shows its dialogs in this process. A recorder program compiled in the constructor is
 * copied under many names to act as installer, caller or uninstaller, and each copy appends its
 * name and arguments to ran.log, so Ran gives the order of launches. The constructor and Dispose
 * set aside and restore the project folder and both logs, discard pending updates and kill every
 * started process.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ionic.Zip;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;
using Ixtelin.UpdateClient;
using Ixtelin.UpdateManager;
using Ixtelin.UpdateManager.Properties;
using Microsoft.CSharp;
using Xunit;

namespace Ixtelin.Tests
{
    /// <summary>
    /// The update manager and cloud installer (004): the updater started as the built program under
    /// Xvfb, the dialogs driven in this process, against the stand-in update server (stubs/).
    /// </summary>
    public class UpdateManagerTests : IDisposable
    {
        private static readonly string Common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string ProjectFolder = Path.Combine(MachineState.IxtelinFolder, "Synapse");
        private static readonly string UpdaterLog = Path.Combine(Common, "IxtelinUpdateManager.log");
        private static readonly string InstallerLog = Path.Combine(Common, "IxtelinSurround.log");
        private static readonly string[] Kept = { ProjectFolder, UpdaterLog, InstallerLog }; // set aside while the tests run
        /// <summary>
        /// A per-instance folder made unique by a GUID. It holds the compiled recorder, its copies,
        /// ran.log, the server folder and the app copy, and Dispose deletes it recursively.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "um-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Servers, updaters and other started processes are collected here so Dispose can kill any
        /// still running.
        /// </summary>
        private readonly List<Process> processes = new List<Process>();

        // Programs run by the updater: each records its name and arguments, then sleeps /sleep:MS and exits /exit:CODE.
        private const string RecorderSource = @"using System; using System.IO; using System.Threading;
class R { static int Main(string[] a) {
  File.AppendAllText(@""LOG"", Path.GetFileName(Environment.GetCommandLineArgs()[0]) + "" "" + string.Join("" "", a) + ""\n"");
  int code = 0;
  foreach (string s in a) { if (s.StartsWith(""/sleep:"")) Thread.Sleep(int.Parse(s.Substring(7))); if (s.StartsWith(""/exit:"")) code = int.Parse(s.Substring(6)); }
  return code; } }";

        public UpdateManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(temp, "server"));
            // The kept paths are moved aside before Clean runs, so Clean deletes only what earlier
            // runs left behind.
            foreach (string path in Kept) MachineState.SetAside(path);
            Clean();
            // LOG in the source is replaced with this instance's ran.log path, so every copy of
            // recorder.exe appends to one log. The path lands inside a verbatim string, so its
            // backslashes need no escaping.
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(temp, "recorder.exe") },
                RecorderSource.Replace("LOG", Path.Combine(temp, "ran.log")));
            Assert.False(results.Errors.HasErrors);
            Singleton<MainStorage>.Instance.Initialize(Storage_Project.Synapse);
        }

        public void Dispose()
        {
            // Processes are killed before the files they may hold open are deleted.
            foreach (Process p in processes)
                if (!p.HasExited) p.Kill();
            log4net.LogManager.ResetConfiguration(); // closes the installer's log file before it is removed
            Clean();
            // The originals are restored only after Clean, since moving them back onto paths the
            // tests still occupy would fail.
            foreach (string path in Kept) MachineState.PutBack(path);
            Directory.Delete(temp, true);
            MachineState.RemoveIxtelinFolderIfLeftEmpty();
        }

        private static void Clean()
        {
            // Queued work is discarded so no test inherits updates pending from another.
            UpdaterWorkList.DiscardPendingUpdates();
            if (Directory.Exists(ProjectFolder)) Directory.Delete(ProjectFolder, true);
            // File.Delete does nothing when the file is absent, so neither log needs an existence
            // check.
            File.Delete(UpdaterLog);
            File.Delete(InstallerLog);
        }

        private static string Repo(string path)
        {
            // Walks up from the test binary folder to the first ancestor that contains a stubs
            // folder, and resolves path against that ancestor.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, path);
        }

        private string[] Ran()
        {
            // Returns an empty array until the first program has run, which the polling loops use
            // to wait for the first launch.
            return File.Exists(Path.Combine(temp, "ran.log")) ? File.ReadAllLines(Path.Combine(temp, "ran.log")) : new string[0];
        }

        private string Copy(string name)
        {
            // Overwrites an earlier copy, so the same name can be reused within one test.
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(temp, name), true);
            return Path.Combine(temp, name);
        }

        /// <summary>
        /// Starts the stand-in update server on a free port with these catalogue modules; points the
        /// UpdateServer setting at it.
        /// </summary>
        private void Serve(params string[] modules)
        {
            // Each module is a JSON object string from Module, and the strings are joined into one
            // array. Calling Serve with no modules writes [].
            File.WriteAllText(Path.Combine(temp, "server", "catalogue.json"), "[" + string.Join(",", modules) + "]");
            var server = Process.Start(new ProcessStartInfo("python3", "\"" + Repo("stubs/update_server.py") + "\" \"" + Path.Combine(temp, "server") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            processes.Add(server);
            Settings.Default["UpdateServer"] = "http://127.0.0.1:" + server.StandardOutput.ReadLine().Split(' ').Last() + "/";
        }

        private static string Module(string name, string version, int priority, string file, string more)
        {
            // more is pasted in raw after File, so it must be JSON members separated by commas
            // with no trailing comma. A lower priority installs first, as the first test shows.
            return "{\"Product\":\"Emily\",\"Name\":\"" + name + "\",\"DisplayName\":\"" + name + "\",\"Version\":\"" + version
                + "\",\"InstallationPriority\":" + priority + ",\"File\":\"" + file + "\"," + more + "}";
        }

        /// <summary>
        /// Asks the server for Emily's updates: they become the pending work, relaunching caller.exe.
        /// </summary>
        private RzUpdateList CheckForUpdates()
        {
            var list = new RzUpdateList();
            // Earlier registrations are cleared so only the named product's updates are fetched.
            Singleton<RzUpdate>.Instance.UnregisterAllUpdates();
            Singleton<RzUpdate>.Instance.RegisterForProductUpdates("Emily");
            Singleton<RzUpdate>.Instance.CheckForUpdates(ref list);
            // Current is read, changed and assigned back, so the caller to relaunch, a recorder
            // copy named caller.exe taking -x, is stored with the pending work.
            UpdaterWorkList work = UpdaterWorkList.Current;
            work.CallerToReload = Copy("caller.exe");
            work.CallerToReloadArguments = new List<string> { "-x" };
            UpdaterWorkList.Current = work;
            return list;
        }

        /// <summary>
        /// Starts the built program (the stand-in shutdown.exe on the PATH), its config pointing at the
        /// stand-in server and its CleanupDownloadFolder set to cleanup; with the shipped manifest beside
        /// it when installer is set.
        /// </summary>
        private Process StartProgram(string args, bool installer = false, bool cleanup = true)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, app = Path.Combine(temp, "app");
            Directory.CreateDirectory(Path.Combine(app, "EULA"));
            // Only the executable and its log4net config are copied; the other assemblies load
            // from the build folder through MONO_PATH.
            var files = new List<string> { "Ixtelin.UpdateManager.exe", "config.log4net" };
            if (installer)
                files.AddRange(new[] { "InstallerManifest.xml", "Installer.ico", Path.Combine("EULA", "IxtelinEULA.rtf") });
            foreach (string file in files)
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file), true);
            // In the copied config, the built server address becomes the one Serve set, and every
            // occurrence of True becomes the value of cleanup; with cleanup false, each True turns
            // into False.
            File.WriteAllText(Path.Combine(app, "Ixtelin.UpdateManager.exe.config"),
                File.ReadAllText(Path.Combine(bin, "Ixtelin.UpdateManager.exe.config")).Replace("http://127.0.0.1:18080/", (string)Settings.Default["UpdateServer"]).Replace("True", cleanup.ToString()));
            var info = new ProcessStartInfo(Path.Combine(app, "Ixtelin.UpdateManager.exe"), args) { UseShellExecute = false, WorkingDirectory = app };
            info.EnvironmentVariables["MONO_PATH"] = bin;
            // The stubs folder is placed first on PATH, joined with a colon as on Unix, so
            // programs the updater starts by name are found there before the system ones.
            info.EnvironmentVariables["PATH"] = Repo("stubs") + ":" + info.EnvironmentVariables["PATH"];
            // Tests read reboot.log in the temp folder to see whether a restart was requested and
            // with what arguments.
            info.EnvironmentVariables["IXTELIN_REBOOT_LOG"] = Path.Combine(temp, "reboot.log");
            Process process = Process.Start(info);
            processes.Add(process);
            return process;
        }

        private void RunUpdater(bool cleanup = true)
        {
            // Starts the updater with the project argument and fails the test if it has not exited
            // within 60 s.
            Assert.True(StartProgram("-project Synapse", false, cleanup).WaitForExit(60000));
        }

        [Fact]
        public void Updater_InstallsPendingWorkInPriorityOrder_AndRelaunchesCaller()
        {
            // app.exe is zipped at the archive root, so once extracted and launched it records its
            // own name.
            Copy("app.exe");
            using (var zip = new ZipFile())
            {
                zip.AddFile(Path.Combine(temp, "app.exe"), "");
                zip.Save(Path.Combine(temp, "server", "pack.zip"));
            }
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(temp, "server", "setup.exe"));
            // Backslashes are doubled because the path is written inside a JSON string.
            string extract = Path.Combine(temp, "extract").Replace("\\", "\\\\");
            Serve(Module("Setup", "1.0.1", 2, "setup.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/exit:0\""),
                Module("Pack", "2.0", 1, "pack.zip", "\"InstallerType\":\"Compressed\",\"CompressedType\":\"zip\",\"CompressedExtractPath\":\"" + extract
                    + "\",\"CompressedLaunchApp\":\"app.exe\",\"CompressedLaunchAppArguments\":\"/exit:0\""));
            Assert.Equal(2, CheckForUpdates().Count);
            // A leftover file in the downloads folder, which the run must remove because cleanup
            // is on.
            string stale = Path.Combine(ProjectFolder, "ProductUpdates", "Downloads", "stale.tmp");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            File.WriteAllText(stale, "");

            RunUpdater();

            // Pack, with priority 1, ran before Setup, with priority 2. The caller was relaunched
            // last, with the updater's arguments placed ahead of its own -x.
            Assert.Equal(new[] { "app.exe /exit:0", "setup.exe /exit:0", "caller.exe -update_completed kCompleted -x" }, Ran());
            string log = File.ReadAllText(UpdaterLog);
            Assert.Contains("Status: 1 of 2 : Downloading [Pack]", log);
            Assert.Contains("Status: 2 of 2 : Installing [Setup]", log);
            Assert.Contains("Progress: 100%", log);
            Assert.False(File.Exists(stale));
            // Exit code 0 with no reboot code is plain success, so no reboot was requested.
            Assert.False(File.Exists(Path.Combine(temp, "reboot.log")));
            // The installed versions now match the catalogue, so a new check finds nothing
            // pending.
            Assert.Empty(CheckForUpdates());
        }

        [Fact]
        public void Updater_NothingPending_FailureStops_RebootCodesRestart()
        {
            // With no pending work, the updater only logs that it has nothing to do.
            RunUpdater();
            Assert.Contains("Status: Nothing to do", File.ReadAllText(UpdaterLog));

            Copy("first.exe");
            Copy("second.exe");
            File.Copy(Path.Combine(temp, "first.exe"), Path.Combine(temp, "server", "first.exe"));
            File.Copy(Path.Combine(temp, "second.exe"), Path.Combine(temp, "server", "second.exe"));
            Serve(Module("First", "1.0", 1, "first.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/exit:3\""),
                Module("Second", "1.0", 2, "second.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/exit:0\""));
            CheckForUpdates();
            string kept = Path.Combine(ProjectFolder, "ProductUpdates", "Downloads", "kept.tmp");
            Directory.CreateDirectory(Path.GetDirectoryName(kept));
            File.WriteAllText(kept, "");
            // Cleanup is off here, so kept.tmp must survive the run.
            RunUpdater(false);
            // First exits with 3, which counts as a failure: Second never runs and the caller is
            // told kFailed.
            Assert.Equal(new[] { "first.exe /exit:3", "caller.exe -update_completed kFailed -x" }, Ran());
            Assert.True(File.Exists(kept));

            // A reboot exit code, hex or decimal, is a success that restarts the machine instead of relaunching the caller.
            File.Delete(Path.Combine(temp, "ran.log"));
            // First's reboot code is written in hex, 0x10 being 16, and Second's in decimal as 17;
            // each installer exits with its own reboot code.
            Serve(Module("First", "1.0", 1, "first.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/exit:16\",\"InstallerRebootExitCode\":\"0x10\""),
                Module("Second", "1.0", 2, "second.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/exit:17\",\"InstallerRebootExitCode\":\"17\""));
            CheckForUpdates();
            RunUpdater();
            // No caller line appears, because a reboot replaces the relaunch and both modules
            // still ran.
            Assert.Equal(new[] { "first.exe /exit:16", "second.exe /exit:17" }, Ran());
            // The arguments passed to shutdown, as recorded in reboot.log.
            Assert.Equal("/r /t 0", File.ReadAllText(Path.Combine(temp, "reboot.log")).Trim());
            // Modules that end with a reboot code are recorded as installed.
            Assert.Equal(new[] { "First", "Second" }, UpdaterWorkList.InstalledVersions().Keys.OrderBy(k => k));
        }

        [Fact]
        public void AdminHelper_RunsLaunchesSentOverItsPipe()
        {
            // A GUID makes the pipe name unique per run.
            string pipe = "um-test-" + Guid.NewGuid().ToString("N");
            StartProgram("-admin " + pipe + " -project Synapse");
            string setup = Copy("setup.exe");
            // Ten connections in turn check that the helper keeps serving after each launch.
            for (int i = 0; i < 10; i++)
                using (var client = new System.IO.Pipes.NamedPipeClientStream(".", pipe, System.IO.Pipes.PipeDirection.InOut))
                {
                    client.Connect(30000);
                    // Each request is four lines: the program path, its arguments, a working
                    // folder and True. The reply line is the program's exit code, so /exit:i comes
                    // back as i.
                    new StreamWriter(client) { AutoFlush = true }.Write(setup + "\n/exit:" + i + "\n" + temp + "\nTrue\n");
                    Assert.Equal(i.ToString(), new StreamReader(client).ReadLine());
                }
            // The launches ran in the order they were sent.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "setup.exe /exit:" + i), Ran());
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern UIntPtr XStringToKeysym(string name);
        [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
        [DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, UIntPtr delay);

        /// <summary>
        /// Types a key into the window under the pointer (the screen's centre, where the windows open).
        /// </summary>
        private static void PressKey(string key)
        {
            // A null name opens the display named by DISPLAY, and the key is sent to it as a press
            // followed by a release.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            byte code = XKeysymToKeycode(display, XStringToKeysym(key));
            XTestFakeKeyEvent(display, code, true, UIntPtr.Zero);
            XTestFakeKeyEvent(display, code, false, UIntPtr.Zero);
            // Flushing pushes the queued events to the X server before the method returns.
            XFlush(display);
        }

        [Fact]
        public void Updater_CancelConfirmed_RelaunchesCallerCancelled()
        {
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(temp, "server", "setup.exe"));
            // The installer sleeps 8 s, so it is still running when the cancel is sent.
            Serve(Module("Setup", "1.0", 1, "setup.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/sleep:8000\""));
            CheckForUpdates();
            Process updater = StartProgram("-project Synapse");
            // Waits up to 30 s (300 × 100 ms) for the installer to start, then lets the window
            // settle.
            for (int i = 0; i < 300 && Ran().Length == 0; i++) System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(1000);
            // Escape asks to cancel, and Return, sent after a pause, confirms the prompt that
            // follows.
            PressKey("Escape");
            System.Threading.Thread.Sleep(1500);
            PressKey("Return");
            Assert.True(updater.WaitForExit(30000));
            // The caller is relaunched with -update_cancelled and a Cancelled completion instead
            // of kCompleted.
            Assert.Equal(new[] { "setup.exe /sleep:8000", "caller.exe -update_cancelled -update_completed Cancelled -x" }, Ran());
        }

        private static T Open<T>() where T : Form
        {
            // Returns null when no form of that type is open, which steps use to wait for a window
            // to open or close.
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Runs show (which opens a modal window) while a timer on this thread takes the steps in turn:
        /// a step that returns false is tried again at the next tick. True when all steps were taken.
        /// </summary>
        private static bool Drive(Action show, params Func<bool>[] steps)
        {
            int next = 0, ticks = 0;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // After 600 ticks, about 60 s, every open form is closed so show returns and
                    // Drive reports false instead of hanging. ToList copies the collection first
                    // because closing a form changes it.
                    if (++ticks > 600)
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
                    else if (next < steps.Length)
                    {
                        // next is advanced before the step runs, so a tick raised while the step
                        // runs does not repeat it. When the step returns false, next is reset so
                        // the step is retried.
                        int i = next++;
                        if (!steps[i]()) next = i;
                    }
                };
                timer.Start();
                // show blocks in its modal loop, and the timer keeps ticking inside that loop.
                show();
            }
            // True only if every step completed before the windows closed.
            return next == steps.Length;
        }

        private static Func<bool> Click(Func<Button> button)
        {
            // Clicked after the tick: a window it opens runs its own loop, in which the timer ticks on.
            return () => { Button b = button(); b.BeginInvoke((Action)b.PerformClick); return true; };
        }

        /// <summary>
        /// The shipped manifest, as the program started from its build folder loads it.
        /// </summary>
        private static InstallerManifest ShippedManifest()
        {
            // Load resolves the default name against the current folder, so the test binary folder
            // is made current first.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            return InstallerManifest.Load(InstallerManifest.DefaultName);
        }

        [Fact]
        public void CloudInstaller_ClosesSynapse_ShowsEula_FindsUpdates()
        {
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(temp, "server", "setup.exe"));
            Serve(Module("Setup", "1.0", 1, "setup.exe", "\"InstallerType\":\"Executable\""));
            InstallerManifest manifest = ShippedManifest();
            // A copy of /bin/sleep named RzSynapse runs for 60 s and is the process the installer
            // must close.
            File.Copy("/bin/sleep", Path.Combine(temp, "RzSynapse"));
            Process synapse = Process.Start(Path.Combine(temp, "RzSynapse"), "60");
            processes.Add(synapse);
            RzRestartWindow dialog = null;
            string title = null, eulaText = null;
            bool result = false;

            // The steps wait for the close prompt, note the title and answer Yes. They then wait
            // for the description with the EULA button, open the EULA, read its text, close it
            // with No, and press Yes once it is gone.
            Assert.True(Drive(() => result = manifest.Execute(),
                () => (dialog = Open<RzRestartWindow>()) != null && dialog.lblDescription.Text == manifest.GetText("lblCloseSynapse"),
                () => { title = dialog.lblTitle.Text; return true; },
                Click(() => dialog.btnYes),
                () => dialog.lblDescription.Text == manifest.GetText("lblDescription") && dialog.btnEULA.Visible,
                Click(() => dialog.btnEULA),
                () => Open<WndoEULA>() != null,
                () => { eulaText = Open<WndoEULA>().Controls.Find("rtfEULA", true)[0].Text; return true; },
                Click(() => Open<WndoEULA>().btnNo),
                () => Open<WndoEULA>() == null,
                Click(() => dialog.btnYes)));

            Assert.Equal(manifest.GetText("lblTitle"), title);
            Assert.Contains("licence agreement", eulaText);
            // Answering Yes on the close prompt ended the running process.
            Assert.True(synapse.HasExited);
            Assert.True(result);
            // The first updater argument is skipped, and the rest must be the project arguments.
            Assert.Equal(new[] { "-project", "Synapse" }, manifest.UpdaterArguments.Skip(1));
            // Executing the manifest queued the single catalogue module as pending work.
            Assert.Equal("Setup", UpdaterWorkList.Current.WorkList.Single().UpdateItem.Name);
        }

        [Fact]
        public void CloudInstaller_Program_NextStartsTheUpdater()
        {
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(temp, "server", "setup.exe"));
            Serve(Module("Setup", "1.0", 1, "setup.exe", "\"InstallerType\":\"Executable\",\"InstallerArguments\":\"/exit:0\""));
            // The program is started with no arguments and with the manifest beside it, which runs
            // it as the installer.
            Process installer = StartProgram("", true);
            // Waits up to 30 s for the installer log to show that the manifest was read.
            for (int i = 0; i < 300 && !(File.Exists(InstallerLog) && File.ReadAllText(InstallerLog).Contains("Manifest follows")); i++)
                System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(1500);
            // Tab moves focus and space presses the focused button.
            PressKey("Tab");
            PressKey("space");
            Assert.True(installer.WaitForExit(30000));
            for (int i = 0; i < 300 && Ran().Length == 0; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(new[] { "setup.exe /exit:0" }, Ran());
            // Waits up to 30 s for the updater log to show the caller relaunch, then a little
            // longer, before the test ends.
            for (int i = 0; i < 300 && !File.ReadAllText(UpdaterLog).Contains("LaunchCallerToReload"); i++) System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(500);
        }

        [Fact]
        public void CloudInstaller_UpToDateOrNetworkDown_QuitsWithoutUpdater()
        {
            // An empty catalogue, so the server offers no updates.
            Serve();
            string server = (string)Settings.Default["UpdateServer"];
            File.WriteAllText(Path.Combine(temp, "server", "modules"), "<html>busy</html>"); // what the server answers under files/
            // Three cases: an empty catalogue reports up to date, while an address that answers
            // HTML and a port with no listener both report network down.
            foreach (var check in new[] { Tuple.Create(server, "lblUpToDate"), Tuple.Create(server + "files/", "lblNetworkDown"), Tuple.Create("http://127.0.0.1:1/", "lblNetworkDown") })
            {
                Settings.Default["UpdateServer"] = check.Item1;
                string expected = check.Item2;
                InstallerManifest manifest = ShippedManifest();
                RzRestartWindow dialog = null;
                bool result = true;
                Assert.True(Drive(() => result = manifest.Execute(),
                    () => (dialog = Open<RzRestartWindow>()) != null && dialog.lblDescription.Text == manifest.GetText("lblDescription"),
                    Click(() => dialog.btnYes),
                    () => dialog.lblDescription.Text == manifest.GetText(expected) && !dialog.btnYes.Visible,
                    Click(() => dialog.btnNo)));
                // Execute returns false in every case, so no updater is started.
                Assert.False(result);
            }
            // The network-down text uses CRLF line breaks.
            Assert.Contains("\r\n", ShippedManifest().GetText("lblNetworkDown"));
        }

        [Fact]
        public void UninstallManager_RunsEachSubfolderUninstaller()
        {
            string root = Path.Combine(temp, "Uninstallers");
            Directory.CreateDirectory(Path.Combine(root, "a"));
            Directory.CreateDirectory(Path.Combine(root, "b"));
            File.WriteAllText(Path.Combine(root, "a", "RzUninstaller.xml"),
                "<Uninstaller><Executable>un.exe</Executable><Arguments>/exit:0 /quiet</Arguments></Uninstaller>");
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(root, "a", "un.exe"));
            // decoy.exe sits in a folder that has an RzUninstaller.xml and must not run. Folder b
            // has no XML, and its setup.exe runs with no arguments.
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(root, "a", "decoy.exe"));
            File.Copy(Path.Combine(temp, "recorder.exe"), Path.Combine(root, "b", "setup.exe"));

            new UninstallManager().Uninstall(root);

            // Lines are trimmed because the recorder writes a trailing space when there are no
            // arguments, and sorted so launch order does not matter.
            Assert.Equal(new[] { "setup.exe", "un.exe /exit:0 /quiet" }, Ran().Select(l => l.Trim()).OrderBy(l => l));
        }

        [Fact]
        public void TopMostMessageBox_ReturnsTheButtonClicked()
        {
            DialogResult ok = DialogResult.None, no = DialogResult.None;
            Assert.True(Drive(() => ok = TopMostMessageBox.Show("Done", "Title"),
                () => Open<TopMostMessageBox>() != null,
                Click(() => (Button)Open<TopMostMessageBox>().Controls.Find("OkButton", false)[0])));
            Assert.True(Drive(() => no = TopMostMessageBox.Show("Sure?", "Title", MessageBoxButtons.YesNo),
                () => Open<TopMostMessageBox>() != null,
                Click(() => (Button)Open<TopMostMessageBox>().Controls.Find("NoButton", false)[0])));
            Assert.Equal(DialogResult.OK, ok);
            Assert.Equal(DialogResult.No, no);
            // With RetryCancel, Show returns Abort without any click.
            Assert.Equal(DialogResult.Abort, TopMostMessageBox.Show("?", "Title", MessageBoxButtons.RetryCancel));
        }

        [Fact]
        public void InstallerManifest_SampleRoundTrip_BadFilesLoadNull()
        {
            string file = Path.Combine(temp, "sample.xml"), copy = Path.Combine(temp, "copy.xml");
            InstallerManifest.WriteSample(file);
            InstallerManifest manifest = InstallerManifest.Load(file);
            Assert.Equal("IXTELIN SURROUND INSTALLER", manifest.GetText("lblTitle"));
            Assert.StartsWith("Ixtelin Synapse 2.0 Installer", manifest.GetText("lblDescription"));
            // An unknown key comes back wrapped in question marks.
            Assert.Equal("?lblNone?", manifest.GetText("lblNone"));
            Assert.Equal(Storage_Project.Synapse, manifest.Project);
            Assert.Equal(IxtelinPlugin.VenusPID, manifest.Devices.Single().DevicePID);
            manifest.Save(copy);
            // Saving and reloading keeps the exact XML text that WriteSample wrote.
            Assert.Equal(File.ReadAllText(file), InstallerManifest.Load(copy).XMLSource);

            File.WriteAllText(copy, "<NotAManifest/>");
            // A wrong root element, text that is not XML and a missing file all load as null.
            Assert.Null(InstallerManifest.Load(copy));
            File.WriteAllText(copy, "not xml");
            Assert.Null(InstallerManifest.Load(copy));
            Assert.Null(InstallerManifest.Load(Path.Combine(temp, "missing.xml")));
        }
    }
}
