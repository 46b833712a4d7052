using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;

namespace Ixtelin
{
    public enum UpdaterWorkAction { kNone, kInstall, kUpdate, kSkip }

    public enum UpdaterWorkResult { kNone, kCompleted, kSkipped, kDownloadFailed, kInstallFailed, kFailed }

    public enum UpdaterOverallResult { kNone, kNothingToDo, kCompleted, kFailed }

    [DataContract(Namespace = "")]
    public class UpdaterWorkItem
    {
        [DataMember] public IxtelinUpdate UpdateItem { get; set; }
        [DataMember] public UpdaterWorkAction UpdateAction { get; set; }
        [DataMember] public UpdaterWorkResult UpdateResult { get; set; }
    }

    /// <summary>
    /// The pending updates. Current is kept in the updater's storage folder, so that the updater
    /// process started after the update check finds it.
    /// </summary>
    [DataContract(Namespace = "")]
    public class UpdaterWorkList
    {
        private static readonly StorageSpecification updaterSpec = new StorageSpecification()
        {
            UserPreference = Storage_UserPreference.kCommon,
            Project = Storage_Project.kCore,
            ProjectFolder = "ProductUpdates"
        };
        private static UpdaterWorkList current;

        [DataMember] public List<UpdaterWorkItem> WorkList { get; set; } = new List<UpdaterWorkItem>();
        [DataMember] public int UpdatesCompleted { get; set; }
        [DataMember] public UpdaterOverallResult UpdateResult { get; set; }
        [DataMember] public string CallerToReload { get; set; } = "";
        [DataMember] public List<string> CallerToReloadArguments { get; set; } = new List<string>();

        private static string PendingFile
        {
            get { return Path.Combine(updaterSpec.FolderName, "PendingUpdates.xml"); }
        }

        /// <summary>
        /// Name and version of each module installed so far.
        /// </summary>
        public static string InstalledFile
        {
            get { return Path.Combine(updaterSpec.FolderName, "InstalledModules.xml"); }
        }

        public int UpdatesRequired
        {
            get { return WorkList.Count(w => w.UpdateAction == UpdaterWorkAction.kInstall || w.UpdateAction == UpdaterWorkAction.kUpdate); }
        }

        /// <summary>
        /// The pending list (an empty one when nothing is pending); setting it stores it.
        /// </summary>
        public static UpdaterWorkList Current
        {
            get
            {
                if (current == null)
                    current = File.Exists(PendingFile) ? Read<UpdaterWorkList>(PendingFile) : new UpdaterWorkList();
                return current;
            }
            set
            {
                current = value;
                Write(PendingFile, value);
            }
        }

        public static void DiscardPendingUpdates()
        {
            current = null;
            File.Delete(PendingFile);
        }

        public static Dictionary<string, string> InstalledVersions()
        {
            return File.Exists(InstalledFile) ? Read<Dictionary<string, string>>(InstalledFile) : new Dictionary<string, string>();
        }

        /// <summary>
        /// Records the item's version as installed.
        /// </summary>
        public void ItemCompleted(UpdaterWorkItem item)
        {
            UpdatesCompleted++;
            Dictionary<string, string> installed = InstalledVersions();
            installed[item.UpdateItem.Name] = item.UpdateItem.Version;
            Write(InstalledFile, installed);
        }

        /// <summary>
        /// Sets the overall result; the list is no longer pending.
        /// </summary>
        public void InstallationCompleted()
        {
            if (UpdatesRequired == 0)
                UpdateResult = UpdaterOverallResult.kNothingToDo;
            else
                UpdateResult = UpdatesCompleted == UpdatesRequired ? UpdaterOverallResult.kCompleted : UpdaterOverallResult.kFailed;
            File.Delete(PendingFile);
        }

        private static T Read<T>(string file)
        {
            using (var stream = File.OpenRead(file))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }

        private static void Write(string file, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Util.GetDataContractAsXmlString(value));
        }
    }
}
