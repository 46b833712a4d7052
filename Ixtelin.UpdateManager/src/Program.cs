using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;
using Ixtelin.UpdateManagerUI;

namespace Ixtelin.UpdateManager
{
    public static class Program
    {
        /// <summary>
        /// -project NAME: runs the updates in the update window (Installer mode when an
        /// InstallerManifest.xml is beside the program). -admin PIPE: runs the admin launches sent to
        /// PIPE until ended. No arguments: runs the cloud installer of the InstallerManifest.xml beside
        /// the program, then the updater it asks for.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string manifestFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InstallerManifest.DefaultName);
            int admin = Array.IndexOf(args, "-admin");
            int project = Array.IndexOf(args, "-project");
            if (admin >= 0)
            {
                Utilities.ServeAdminLaunches(args[admin + 1]);
            }
            else if (project >= 0)
            {
                Log4netLogger.Configure("IxtelinUpdateManager", "config.log4net", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                Singleton<MainStorage>.Instance.Initialize((Storage_Project)Enum.Parse(typeof(Storage_Project), args[project + 1]));
                var mode = File.Exists(manifestFile) ? UpdateManager_Mode.Installer : UpdateManager_Mode.Updater;
                Application.Run(new UpdateManager(true, null, null, mode).window);
            }
            else
            {
                InstallerManifest manifest = InstallerManifest.Load(manifestFile);
                if (manifest != null && manifest.Execute())
                    Process.Start(manifest.UpdaterArguments[0], string.Join(" ", manifest.UpdaterArguments.Skip(1)));
            }
        }
    }
}
