using System.Globalization;
using System.Resources;

namespace Ixtelin.UpdateManager.Resources.Cultures
{
    /// <summary>
    /// The UI strings (Resources.resx beside this file).
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("Ixtelin.UpdateManager.Resources.Cultures.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string IxtelinUpdateManager { get { return ResourceManager.GetString("IxtelinUpdateManager", Culture); } }
        public static string None { get { return ResourceManager.GetString("None", Culture); } }
        public static string Installing { get { return ResourceManager.GetString("Installing", Culture); } }
        public static string Updating { get { return ResourceManager.GetString("Updating", Culture); } }
        public static string Skipping { get { return ResourceManager.GetString("Skipping", Culture); } }
        public static string Completed { get { return ResourceManager.GetString("Completed", Culture); } }
        public static string Skipped { get { return ResourceManager.GetString("Skipped", Culture); } }
        public static string DownloadFailed { get { return ResourceManager.GetString("DownloadFailed", Culture); } }
        public static string InstallationFailed { get { return ResourceManager.GetString("InstallationFailed", Culture); } }
        public static string Failed { get { return ResourceManager.GetString("Failed", Culture); } }
        public static string Unknown { get { return ResourceManager.GetString("Unknown", Culture); } }
        public static string Downloading { get { return ResourceManager.GetString("Downloading", Culture); } }
        public static string Preparing { get { return ResourceManager.GetString("Preparing", Culture); } }
        public static string LABEL_PROGRESS_INFO { get { return ResourceManager.GetString("LABEL_PROGRESS_INFO", Culture); } }
        public static string AllUpdatesCompleted { get { return ResourceManager.GetString("AllUpdatesCompleted", Culture); } }
        public static string NothingToDo { get { return ResourceManager.GetString("NothingToDo", Culture); } }
        public static string kConfirmCancel { get { return ResourceManager.GetString("kConfirmCancel", Culture); } }
        public static string kCancel { get { return ResourceManager.GetString("kCancel", Culture); } }
        public static string OK { get { return ResourceManager.GetString("OK", Culture); } }
        public static string Yes { get { return ResourceManager.GetString("Yes", Culture); } }
        public static string No { get { return ResourceManager.GetString("No", Culture); } }
    }
}
