/*
 * Loads, saves and runs an XML manifest that drives a modal update dialog for one project. Execute
 * sets up logging and storage, then tryExecute seeds UpdaterArguments with the running
 * executable's path and shows an RzRestartWindow shared by every handler. While Synapse runs, Yes
 * closes it on a background task and rechecks on the UI thread. Otherwise Yes registers the
 * manifest's products and devices, checks for updates in the background and handles the result on
 * the UI thread. When updates exist, "-project" and the project are appended and the dialog
 * closes, so Execute returns true only when that happens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;
using Ixtelin;
using Ixtelin.UpdateClient;
using System.Threading.Tasks;


namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// One caption or message, keyed by ItemName, that GetText looks up; the Order values fix
    /// element order in the serialized XML.
    /// </summary>
    [DataContract(Name = "DisplayItem", Namespace = "")]
    public class DisplayItem
    {
        [DataMember(Name = "ItemName", Order = 11)]
        public string ItemName { get; set; }
        [DataMember(Name = "ItemValue", Order = 12)]
        public string ItemValue { get; set; }
        /// <summary>
        /// The lack of a parameterless constructor does not stop loading, because
        /// DataContractSerializer creates objects without calling constructors.
        /// </summary>
        public DisplayItem(string itemName, string itemValue)
        {
            ItemName = itemName;
            ItemValue = itemValue;
        }

    }

    [DataContract(Name = "ManifestProduct", Namespace = "")]
    public class ManifestProduct
    {
        [DataMember(Name = "ProductName", Order = 11)]
        public string ProductName { get; set; }
        /// <summary>
        /// When true, registerProducts also registers every distinct PID found in a fresh
        /// IxtelinHIDList under this product.
        /// </summary>
        [DataMember(Name = "InstallIxtelinDevices", Order = 12)]
        public bool InstallIxtelinDevices { get; set; }

        public ManifestProduct() { }

    }

    [DataContract(Name = "ManifestDevice", Namespace = "")]
    public class ManifestDevice
    {
        /// <summary>
        /// With no Name given, the XML element takes the property name, DevicePID.
        /// </summary>
        [DataMember()]
        public ushort DevicePID { get; set; }

        public ManifestDevice() { }

    }

    [DataContract(Name = "InstallerManifest", Namespace = "")]
    public class InstallerManifest
    {
        public const string DefaultName = "InstallerManifest.xml";
        /// <summary>
        /// Static and null until Execute configures logging, so errors raised by Load before
        /// Execute are caught but not recorded.
        /// </summary>
        private static ILogger _logger = null;

        [DataMember(Name = "Messages", Order = 11)]
        public List<DisplayItem> Messages { get; set; }
        [DataMember(Name = "ProgramIcon", Order = 12)]
        public string ProgramIcon { get; set; }
        [DataMember(Name = "Project", Order = 13)]
        public Storage_Project Project { get; set; }
        [DataMember(Name = "LogName", Order = 14)]
        public string LogName { get; set; }
        [DataMember(Name = "Filename_EULA", Order = 16)]
        public string Filename_EULA { get; set; }
        [DataMember(Name = "Filename_CycleText", Order = 17)]
        public string Filename_CycleText { get; set; }

        [DataMember(Name = "Products", Order = 31)]
        public List<ManifestProduct> Products { get; set; }
        [DataMember(Name = "Devices", Order = 41)]
        public List<ManifestDevice> Devices { get; set; }



        /// <summary>
        /// Raw XML text, cached by Load and by Save and written to the debug log by Execute.
        /// </summary>
        [IgnoreDataMember()]
        public string XMLSource { get; set; }

        /// <summary>
        /// Built up while the dialog runs; Execute returns true only when it holds at least three
        /// entries.
        /// </summary>
        [IgnoreDataMember()]
        public List<string> UpdaterArguments { get; set; }

        /// <summary>
        /// Result of the last update check, or null when that check faulted.
        /// </summary>
        [IgnoreDataMember()]
        public RzUpdateList UpdateList { get; set; }

        /// <summary>
        /// Returns the first item whose key matches, turning each literal backslash-n pair into
        /// CRLF, so "Line1\nLine2" in the XML becomes two lines. A missing key yields "?key?", e.g.
        /// "?btnNext?", which keeps the gap visible in the UI.
        /// </summary>
        public string GetText(string itemName)
        {
            DisplayItem display = Messages.FirstOrDefault((p) => p.ItemName == itemName);

            if (display != null)
            {
                if (display.ItemValue.Contains("\\n"))
                {
                    return display.ItemValue.Replace(@"\n", "\r\n");
                }
                return display.ItemValue;
            }
            return string.Format("?{0}?", itemName);
        }

        public void Save(string filename)
        {
            // Caches the serialized text in XMLSource before writing, replacing any existing file.
            XMLSource = Util.GetDataContractAsXmlString(this);
            File.WriteAllText(filename, XMLSource);
        }
        public static InstallerManifest Load()
        {
            return Load(InstallerManifest.DefaultName);
        }

        /// <summary>
        /// Returns null both when the file is missing and when reading or deserializing throws; the
        /// exception is only logged if Execute has already set the logger.
        /// </summary>
        public static InstallerManifest Load(string filename)
        {
            InstallerManifest manifest = null;
            try
            {

                if (File.Exists(filename))
                {
                    string xmlsource = File.ReadAllText(filename);
                    if (xmlsource != null)
                    {
                        var serializer = new DataContractSerializer(typeof(InstallerManifest));

                        using (var stringReader = new StringReader(xmlsource))
                        {
                            var reader = new XmlTextReader(stringReader);
                            // Stops the reader from resolving external resources referenced by the
                            // document while it is parsed.
                            reader.XmlResolver = null;

                            manifest = serializer.ReadObject(reader) as InstallerManifest;

                            reader.Close();
                        }
                        manifest.XMLSource = xmlsource;
                    }
                }
                else
                {
                    manifest = null;
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Error(ex, "Load from {0}", filename);
                }
            }


            return manifest;
        }


        /// <summary>
        /// The first argument is this process's executable path. showDialog blocks until the dialog
        /// closes, and any exception clears the arguments so Execute returns false.
        /// </summary>
        public void tryExecute()
        {
            try
            {
                UpdaterArguments = new List<string>
                { System.Environment.GetCommandLineArgs()[0] };
                showDialog();
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Error(ex, "failed in setup tasks");
                }
                UpdaterArguments.Clear();
            }

        }

        /// <summary>
        /// Created in showDialog and used by every handler below, which all run on the thread that
        /// created it.
        /// </summary>
        RzRestartWindow dialog;

        /// <summary>
        /// Setting btnYes to DialogResult.None keeps a Yes click from closing the modal dialog, so
        /// the wired handlers decide when it closes. The icon is loaded from the ProgramIcon path,
        /// and the EULA stays hidden until readyForUpdates.
        /// </summary>
        private void showDialog()
        {
            dialog = new RzRestartWindow(GetText("lblTitle"), GetText("lblDescription"),
                GetText("btnNext"), GetText("btnCancel"));
            dialog.btnYes.DialogResult = System.Windows.Forms.DialogResult.None;
            dialog.Icon = new System.Drawing.Icon(ProgramIcon);
            dialog.TopMost = false;
            dialog.Hide_EULA();

            // Synapse 1.N up through 2.0 has a legacy bug that will fail an update if it's running.


            if (Interop.SynapseIsRunning())
            {
                waitForSynapse();
            }
            else
            {
                readyForUpdates();
            }


            // Blocks until task_LaunchUpdater closes the dialog or the user closes it.
            dialog.ShowDialog();
        }

        /// <summary>
        /// Points the Yes button at closing Synapse. Because task_CheckSynapse can call this again,
        /// the handler subscribed here removes itself first so it fires once per subscription.
        /// </summary>
        private void waitForSynapse()
        {
            dialog.Description = GetText("lblCloseSynapse");
            dialog.ButtonYes_Text = GetText("btnCloseSynapse");
            dialog.OnYesClick += new RzRestartWindow.YesClick(btnCloseSynapse);
        }
        /// <summary>
        /// Shows the EULA link and points Yes at the update check.
        /// </summary>
        private void readyForUpdates()
        {

            dialog.Description = GetText("lblDescription");
            dialog.ButtonYes_Text = GetText("btnNext");
            dialog.Enable_EULA(GetText("lblAccepted"));
            dialog.OnEULAClick += new RzRestartWindow.EULAClick(EULAClick);
            // prepare the UI for taking action from the Yes button.
            dialog.OnYesClick += new RzRestartWindow.YesClick(btnCheckForUpdates);
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal when target and
        /// method match.
        /// </summary>
        private void btnCloseSynapse(object sender, EventArgs e)
        {
            // make it so the close Synapse button doesn't  fire again
            dialog.OnYesClick -= new RzRestartWindow.YesClick(btnCloseSynapse);
            // ok, close Synapse.  Because the Kill Synapse call is async, the UI will need to wait.
            dialog.DescriptionCentered = GetText("lblCloseSynapseWait");
            dialog.Cursor = Cursors.WaitCursor;

            // Captured on the dialog's thread so the continuation can update the dialog's controls
            // there.
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();

            Task.Factory.StartNew(
                () =>
                {
                    task_CloseSynapse();
                }).ContinueWith(
                _ =>
                {
                    // Runs whether task_CloseSynapse completes or faults, since ContinueWith is
                    // given no continuation options.
                    task_CheckSynapse();

                }, scheduler);

        }


        /// <summary>
        /// Polls up to 3000 times at 500 ms, roughly 25 minutes at most, and returns as soon as no
        /// running Synapse is detected.
        /// </summary>
        private void task_CloseSynapse()
        {

            Interop.CloseSynapse();

            // give it a grace period for Synapse to close.
            for (int i = 0; i < 30 * 100; i++)
            {
                if (Interop.SynapseIsRunning())
                {
                    // close Synapse has been kicked off.  Wait for all instances of Synapse to close down.
                    Thread.Sleep(500);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Restores the cursor and either offers the close button again or moves on to the update
        /// check.
        /// </summary>
        private void task_CheckSynapse()
        {
            dialog.Cursor = Cursors.Default;
            if (Interop.SynapseIsRunning())
            {
                waitForSynapse();
            }
            else
            {
                readyForUpdates();
            }
        }

        /// <summary>
        /// Unsubscribes first so further Yes clicks do nothing, disables Yes and shows the wait
        /// message with only a cancel button while the background check runs.
        /// </summary>
        private void btnCheckForUpdates(object sender, EventArgs e)
        {
            dialog.OnYesClick -= new RzRestartWindow.YesClick(btnCheckForUpdates);
            dialog.Cursor = Cursors.WaitCursor;
            dialog.Hide_EULA();
            dialog.Set_Yes_Status(false, false);
            dialog.PromptWithNoButton(GetText("lblPleaseWait"), GetText("btnCancel"));
            dialog.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();

            Task<RzUpdateList>.Factory.StartNew(
                () =>
                {
                    return task_CheckForUpdates();
                }).ContinueWith(
                p =>
                {

                    // A faulted check passes null, which networkIsUp reports to the user as the
                    // network being down.
                    task_LaunchUpdater(p.IsFaulted ? null : p.Result);

                }, scheduler);
        }
        private void showEULA()
        {
            dialog.Enable_EULA(GetText("lblAccepted"));
            dialog.OnEULAClick += new RzRestartWindow.EULAClick(EULAClick);
        }

        /// <summary>
        /// Shows the EULA viewer modally only when a file name is set and the file exists;
        /// otherwise the click does nothing.
        /// </summary>
        private void EULAClick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Filename_EULA) && System.IO.File.Exists(Filename_EULA))
            {
                using (var eula = new WndoEULA(Filename_EULA))
                    eula.ShowDialog();
            }
        }

        /// <summary>
        /// Runs on a worker thread. It discards pending updates and clears earlier registrations so
        /// only this manifest's products and devices are checked, then RzUpdate fills the list
        /// through the ref parameter.
        /// </summary>
        private RzUpdateList task_CheckForUpdates()
        {
            UpdaterWorkList.DiscardPendingUpdates();
            RzUpdateList updateList = new RzUpdateList();

            Singleton<RzUpdate>.Instance.UnregisterAllUpdates();
            registerProducts();
            registerDevices();

            Singleton<RzUpdate>.Instance.CheckForUpdates(ref updateList);

            return updateList;
        }

        /// <summary>
        /// Reads the UpdateList field, so task_LaunchUpdater must store the list before calling
        /// this. On false it clears the arguments and leaves the dialog open on a quit prompt.
        /// </summary>
        private bool networkIsUp()
        {
            // A failed update check (no list) is shown as the server not being reached.
            bool networkUp = UpdateList != null && Singleton<MainStorage>.Instance.NetworkIsUp;
            if (networkUp == false)
            {
                dialog.Cursor = Cursors.Default;
                UpdaterArguments.Clear();
                dialog.PromptWithNoButton(GetText("lblNetworkDown"), GetText("btnQUIT"));
            }
            return networkUp;
        }
        /// <summary>
        /// Runs on the dialog's thread as the continuation of the update check.
        /// </summary>
        private void task_LaunchUpdater(RzUpdateList updateList)
        {
            dialog.Cursor = Cursors.Default;
            UpdateList = updateList; // save this

            // When the network is down or the check failed, the arguments are cleared and the dialog
            // stays open on a quit prompt.
            if (networkIsUp())
            {

                // Adds "-project" and the project's text, giving three arguments with the
                // executable path, which is what Execute's count test expects.
                if (UpdateList.Count > 0)
                {
                    UpdaterArguments.Add("-project");
                    UpdaterArguments.Add(Project.ToString());

                    var programFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    // Falls back to the plain Program Files folder when the 32-bit folder does not
                    // exist.
                    if (!Directory.Exists(programFolder))
                    {
                        programFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    }

                    // The work list is modified and then assigned back to Current so the reload
                    // target set below is stored there.
                    var workList = UpdaterWorkList.Current;
                    if (workList != null)
                    {
                        if (this.Project == Storage_Project.Synapse)
                        {
                            // For example, with programFolder = "C:\Program Files (x86)" the updater reloads
                            // "C:\Program Files (x86)\Ixtelin\Synapse\RzSynapse.exe -launch".
                            workList.CallerToReload = System.IO.Path.Combine(programFolder, @"Ixtelin\Synapse\RzSynapse.exe");
                            workList.CallerToReloadArguments = new List<string> { "-launch" };

                        }
                        UpdaterWorkList.Current = workList;
                    }
                    // Closing ends ShowDialog in showDialog, so tryExecute and then Execute return
                    // with the arguments intact.
                    dialog.Close(); // default fault result will be handled in YesUnderstand
                    return;
                }
                else
                {
                    // No updates means the arguments are cleared and Execute will return false
                    // once the user quits.
                    UpdaterArguments.Clear();

                    // everything's up to date.  Prompt the user in the UI.
                    dialog.PromptWithNoButton(GetText("lblUpToDate"), GetText("btnQUIT"));

                    dialog.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

                }
            }
        }

        /// <summary>
        /// Registers each product by name and, when its flag is set, every distinct PID of the
        /// attached HID devices. A null Products or Devices list makes the background check fault,
        /// which is then reported as network down.
        /// </summary>
        private void registerProducts()
        {
            foreach (var p in Products)
            {
                // register the product itself
                Singleton<RzUpdate>.Instance.RegisterForProductUpdates(p.ProductName);

                // register the devices relative to this product
                if (p.InstallIxtelinDevices == true)
                {
                    IxtelinHIDList list = new IxtelinHIDList();
                    foreach (ushort pid in list.DistinctPIDs)
                    {
                        Singleton<RzUpdate>.Instance.RegisterForDeviceUpdatesByPid(pid);
                    }
                }
            }
        }
        /// <summary>
        /// Registers each PID listed in the manifest, independent of any product flag.
        /// </summary>
        private void registerDevices()
        {
            foreach (var d in Devices)
            {
                // register the devices relative to this product
                Singleton<RzUpdate>.Instance.RegisterForDeviceUpdatesByPid(d.DevicePID);
            }
        }

        /// <summary>
        /// Configures log4net under the CommonApplicationData folder, logs the manifest text,
        /// initializes MainStorage for Project and runs the dialog.
        /// </summary>
        public bool Execute()
        {

            try
            {
                string logPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // With LogName "IxtelinSurround" the log uses that name; with no LogName it uses
                // MainStorage's name for Project.
                string name = String.IsNullOrEmpty(LogName) ? Singleton<MainStorage>.Instance.ProjectNameString(Project) : LogName;
                Log4netLogger.Configure(name, "config.log4net", logPath);
                _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);


                _logger.Debug("Cloud Installer, Manifest follows\r\n{0}", this.XMLSource);
                Singleton<MainStorage>.Instance.Initialize(Project);
                this.tryExecute();
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Error(ex, "{0}::Failed", MethodBase.GetCurrentMethod().Name);
                }
                // A fresh empty list keeps the count test below from failing on a null list and
                // makes Execute return false.
                UpdaterArguments = new List<string>();
            }

            // Executable path, "-project" and the project give 3; any other outcome leaves fewer.
            return UpdaterArguments.Count >= 3;
        }

        /// <summary>
        /// Writes a starter manifest with four messages; the other keys the dialog asks for, such
        /// as lblCloseSynapse or lblPleaseWait, would show as "?key?" until added.
        /// </summary>
        public static void WriteSample(string filename)
        {
            var sampleMessages = new List<DisplayItem>();

            sampleMessages.Add(new DisplayItem("lblTitle", "IXTELIN SURROUND INSTALLER"));
            sampleMessages.Add(new DisplayItem("lblDescription", "Ixtelin Synapse 2.0 Installer with Ixtelin Surround.  Click next to continue."));
            sampleMessages.Add(new DisplayItem("btnNext", "NEXT"));
            sampleMessages.Add(new DisplayItem("btnCancel", "CANCEL"));

            var im = new InstallerManifest
            {
                Messages = sampleMessages,
                Project = Storage_Project.Synapse,
                ProgramIcon = "Installer.ico",
                LogName = "IxtelinSurround",
                Filename_EULA = @"EULA\IxtelinEULA.rtf",
                Filename_CycleText = "CycleText.txt",
                Products = new List<ManifestProduct>
                {
                    new ManifestProduct { ProductName = "Emily", InstallIxtelinDevices = true }
                },
                Devices = new List<ManifestDevice>
                {
                    new ManifestDevice { DevicePID = IxtelinPlugin.VenusPID}
                }
            };

            im.Save(filename);
        }
    }
}
