using System.Configuration;

namespace Ixtelin.UpdateManager.Properties
{
    /// <summary>
    /// The program's settings (applicationSettings in the app config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Empty and recreate the download folder before the updates.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool CleanupDownloadFolder
        {
            get { return (bool)this["CleanupDownloadFolder"]; }
        }

        /// <summary>
        /// Address of the update server.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:18080/")]
        public string UpdateServer
        {
            get { return (string)this["UpdateServer"]; }
        }
    }
}
