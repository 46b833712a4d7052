using System.Runtime.Serialization;

namespace Ixtelin
{
    /// <summary>
    /// One module on the update server, as its catalogue describes it.
    /// </summary>
    [DataContract(Namespace = "")]
    public class IxtelinUpdate
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string ModuleType { get; set; }
        [DataMember] public string DownloadURL { get; set; }
        [DataMember] public ulong InstallationPriority { get; set; }
        [DataMember] public string InstallerType { get; set; }
        [DataMember] public string InstallerArguments { get; set; }
        [DataMember] public string InstallerRebootExitCode { get; set; }
        [DataMember] public bool AdminPrivilegeRequired { get; set; }
        [DataMember] public bool HideUpdateManager { get; set; }
        [DataMember] public string CompressedType { get; set; }
        [DataMember] public string CompressedExtractPath { get; set; }
        [DataMember] public string CompressedLaunchApp { get; set; }
        [DataMember] public string CompressedLaunchAppArguments { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public bool RebootRequired { get; set; }

        public IxtelinUpdate()
        {
            SetDefaults(default(StreamingContext));
        }

        /// <summary>
        /// Texts the catalogue leaves out are "".
        /// </summary>
        [OnDeserializing]
        private void SetDefaults(StreamingContext context)
        {
            Name = DisplayName = Version = ModuleType = DownloadURL = InstallerType = InstallerArguments = "";
            InstallerRebootExitCode = CompressedType = CompressedExtractPath = CompressedLaunchApp = "";
            CompressedLaunchAppArguments = FileName = "";
        }
    }

    /// <summary>
    /// The user state of a download.
    /// </summary>
    public class IxtelinDownloadDetails
    {
    }
}
