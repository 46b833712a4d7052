using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Ixtelin.UpdateManager.Properties
{
    /// <summary>
    /// The program's images and constants (Resources.resx beside this file).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("Ixtelin.UpdateManager.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap updatemgr_restart_bgd { get { return (Bitmap)ResourceManager.GetObject("updatemgr_restart_bgd", Culture); } }
        internal static Bitmap close_ON { get { return (Bitmap)ResourceManager.GetObject("close_ON", Culture); } }
        internal static Bitmap ixtelin_close { get { return (Bitmap)ResourceManager.GetObject("ixtelin_close", Culture); } }
        internal static Bitmap Login_button_ON { get { return (Bitmap)ResourceManager.GetObject("Login_button_ON", Culture); } }
        internal static Bitmap Login_button { get { return (Bitmap)ResourceManager.GetObject("Login_button", Culture); } }
        internal static Bitmap EULA_background { get { return (Bitmap)ResourceManager.GetObject("EULA_background", Culture); } }
        internal static string kRestartExitCode { get { return ResourceManager.GetString("kRestartExitCode", Culture); } }
    }
}
