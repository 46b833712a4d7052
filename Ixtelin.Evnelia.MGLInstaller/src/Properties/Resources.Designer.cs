namespace Ixtelin.Evnelia.MGLInstaller.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly-typed access to Resources.resx: the XML text of the master game lists.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Ixtelin.Evnelia.MGLInstaller.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string MasterGameList
        {
            get { return ResourceManager.GetString("MasterGameList", Culture); }
        }

        internal static string MasterGameListExt
        {
            get { return ResourceManager.GetString("MasterGameListExt", Culture); }
        }
    }
}
