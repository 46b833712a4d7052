using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using Ixtelin.UpdateManager.Properties;

namespace Ixtelin.UpdateClient
{
    public class RzUpdateList : List<IxtelinUpdate>
    {
    }

    /// <summary>
    /// Asks the update server (setting UpdateServer) for the modules of the registered products and
    /// devices: GET modules?product=NAME and modules?pid=PID answer a JSON list of modules.
    /// </summary>
    public class RzUpdate
    {
        private readonly List<string> queries = new List<string>();

        public void UnregisterAllUpdates()
        {
            queries.Clear();
        }

        public void RegisterForProductUpdates(string productName)
        {
            queries.Add("product=" + Uri.EscapeDataString(productName));
        }

        public void RegisterForDeviceUpdatesByPid(ushort pid)
        {
            queries.Add("pid=" + pid);
        }

        /// <summary>
        /// Lists every module newer than the installed one; the list becomes the pending
        /// UpdaterWorkList.Current. A server that can't be reached gives no modules.
        /// </summary>
        public void CheckForUpdates(ref RzUpdateList updateList)
        {
            Dictionary<string, string> installed = UpdaterWorkList.InstalledVersions();
            var serializer = new DataContractJsonSerializer(typeof(List<IxtelinUpdate>));
            var work = new UpdaterWorkList();
            foreach (string query in queries)
            {
                List<IxtelinUpdate> modules;
                try
                {
                    using (var client = new WebClient())
                    using (var stream = new MemoryStream(client.DownloadData(new Uri(new Uri(Settings.Default.UpdateServer), "modules?" + query))))
                        modules = (List<IxtelinUpdate>)serializer.ReadObject(stream);
                }
                catch (WebException)
                {
                    continue;
                }
                foreach (IxtelinUpdate module in modules)
                {
                    string version;
                    bool isInstalled = installed.TryGetValue(module.Name, out version);
                    if ((isInstalled && new Version(version) >= new Version(module.Version)) || updateList.Any(u => u.Name == module.Name))
                        continue;
                    updateList.Add(module);
                    work.WorkList.Add(new UpdaterWorkItem { UpdateItem = module, UpdateAction = isInstalled ? UpdaterWorkAction.kUpdate : UpdaterWorkAction.kInstall });
                }
            }
            UpdaterWorkList.Current = work;
        }
    }
}
