namespace Ixtelin.UpdateManager
{
    public enum UpdateManager_Mode
    {
        Updater,
        Installer
    }

    public static class UpdateManagerTools
    {
        /// <summary>
        /// The folder of uninstallers, beside the program or in the updater's storage folder.
        /// </summary>
        public const string folderUninstaller = "Uninstallers";
    }
}
