using System;
using System.IO;
using System.Net;
using System.Threading;
using Ixtelin.UpdateManager.Properties;

namespace Ixtelin.Storage
{
    public enum Storage_Project
    {
        kCore,
        Synapse
    }

    public enum Storage_UserPreference
    {
        kCommon
    }

    /// <summary>
    /// The project's storage and its link to the update server (setting UpdateServer).
    /// </summary>
    public class MainStorage
    {
        public Storage_Project Project { get; private set; }

        public void Initialize(Storage_Project project)
        {
            Project = project;
        }

        public string ProjectNameString(Storage_Project project)
        {
            return project == Storage_Project.kCore ? "Core" : project.ToString();
        }

        /// <summary>
        /// True when the update server answers.
        /// </summary>
        public bool NetworkIsUp
        {
            get
            {
                try
                {
                    using (var client = new WebClient())
                        client.DownloadString(Settings.Default.UpdateServer);
                    return true;
                }
                catch (WebException ex)
                {
                    return ex.Response != null;
                }
            }
        }

        /// <summary>
        /// Downloads update.DownloadURL into folder, reporting progress to progressHandler, and waits
        /// for the end. downloadedFile is the file's path, or "" when the download failed.
        /// </summary>
        public void DownloadUpdateAsync(IxtelinUpdate update, string folder, ref string downloadedFile, DownloadProgressChangedEventHandler progressHandler)
        {
            downloadedFile = "";
            Uri url = new Uri(update.DownloadURL);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Path.GetFileName(url.LocalPath));
            bool ok = false;
            using (var done = new ManualResetEvent(false))
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += progressHandler;
                client.DownloadFileCompleted += (s, e) => { ok = e.Error == null && !e.Cancelled; done.Set(); };
                client.DownloadFileAsync(url, file, new IxtelinDownloadDetails());
                done.WaitOne();
            }
            if (ok)
                downloadedFile = file;
        }
    }

    /// <summary>
    /// A storage folder: CommonApplicationData\Ixtelin\&lt;project&gt;\&lt;ProjectFolder&gt;, where kCore is the
    /// project MainStorage was initialized with.
    /// </summary>
    public class StorageSpecification
    {
        public Storage_UserPreference UserPreference { get; set; }
        public Storage_Project Project { get; set; }
        public string ProjectFolder { get; set; }

        public string FolderName
        {
            get
            {
                MainStorage storage = Emily.Common.Singleton<MainStorage>.Instance;
                Storage_Project project = Project == Storage_Project.kCore ? storage.Project : Project;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Ixtelin", storage.ProjectNameString(project), ProjectFolder);
            }
        }
    }
}
