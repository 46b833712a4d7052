/*
 * Runs one update or install pass over the pending modules in UpdaterWorkList.Current and reports
 * its progress either through a window it builds itself or through a host's UI. The constructor
 * can build an UpdateWindow and hook its load, closing, closed and cancel events, and loading that
 * window calls Run. Run starts a worker thread, which may start a second, elevated instance of
 * this executable when a non-administrator has admin-only items to install. The worker then sorts
 * the items and downloads and installs them, stopping at the first one that fails, and reports
 * each step by raising the Show, Hide, Close and Set events. The fields restartRequired,
 * userCancelledUpdate and userDeclinedUAC are written during the pass and read in its final block.
 * That block reboots or relaunches the caller with result arguments, then exits the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;
using Ixtelin.UpdateManagerUI;
using Cultures = Ixtelin.UpdateManager.Resources.Cultures;
using System.Globalization;

namespace Ixtelin
{
    namespace UpdateManager
    {
        /// <summary>
        /// Implements IUpdateManagerUI as a set of events, one per UI action. The worker thread
        /// raises them, and whoever subscribes does the display work. The UpdateWindow factory
        /// methods are handed this instance.
        /// </summary>
        public class UpdateManager : IUpdateManagerUI
        {
            /// <summary>
            /// Set only when the constructor is asked to create a window. It stays null when a host
            /// window supplies the UI, so the window property and the form event wiring depend on
            /// it.
            /// </summary>
            private UpdateWindow ui;
            /// <summary>
            /// Guards Form_Load so that Run, and with it the worker thread, starts at most once per
            /// instance even if Load fires again.
            /// </summary>
            private bool running = false;
            /// <summary>
            /// Written on the UI thread by User_Cancelled before the worker is aborted. The
            /// worker's final block reads it, so LaunchCallerToReload reports the pass as
            /// cancelled.
            /// </summary>
            private bool userCancelledUpdate;
            /// <summary>
            /// Reset and possibly set by CheckForInstallersRequiringAdminPrivileges when the
            /// elevated helper cannot be started. When it is true, Run skips every download and
            /// install, and the caller is relaunched with the Declined_UAC result.
            /// </summary>
            private bool userDeclinedUAC;

            /// <summary>
            /// Becomes true when an installed item reports RebootRequired. At the end of the pass
            /// it triggers Utilities.RebootSystem and suppresses relaunching the caller.
            /// </summary>
            private bool restartRequired;
            /// <summary>
            /// Elevated helper process started when admin-only items must be installed. The final
            /// block of the pass kills it if it is still running and clears the reference before
            /// the process exits.
            /// </summary>
            private Process adminSubProcess;
            /// <summary>
            /// Chooses between the updater and installer window in Initialize, and is handed to
            /// Utilities.RebootSystem when a reboot is needed.
            /// </summary>
            private UpdateManager_Mode runMode;
            /// <summary>
            /// Worker thread that runs the whole update sequence. User_Cancelled aborts it, and its
            /// finally block still performs the cleanup and exit.
            /// </summary>
            private Thread RUMThread;
            //
            // Summary:
            //     Set when the window is closing; ends the short wait after the updates.
            private ManualResetEvent mre = new ManualResetEvent(false);
            //
            // Summary:
            //     log used in debug mode.
            private static readonly ILogger _logger = 
                new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

            /// <summary>
            /// Construct an UpdateManager object.
            /// If a UI window is requested, the UpdateManager creates one.
            /// </summary>
            /// <param name="createWindow">If true, the UpdateManager will create a UI window.
            /// A false value indicates that the UpdateManager will use a host window's UI interface.</param>
            /// <param name = "windowCaption" > The caption for a newly created UI window</param>
            /// <param name = "iconFile" > The icon for a newly created UI window</param>
            public UpdateManager(bool createWindow, string windowCaption, string iconFile, UpdateManager_Mode mode)
            {
                // Only sets up the window; no update work starts here. With a window, Run is
                // called from its Load handler. Without one, nothing in this class calls Run, so
                // it has to be called from outside.
                Initialize(createWindow, windowCaption, iconFile, mode);
            }


            #region PRIVATE
            //
            // Summary:
            //     Initializes the UI window and related events. When the window is loaded,
            // the Run() method is called to run the update routine.
            //
            // Parameters:
            //   createWindow:
            //     Determines whether to create a UI window or not.
            //
            //   windowCaption:
            //     the caption of the UI window.
            //
            //   iconFile:
            //     the icon of the UI window.
            //
            //   mode:
            //     Either an updater window or an install window. Commands the UpdateManager_Mode enum object.
            private void Initialize(bool createWindow, string windowCaption, string iconFile, UpdateManager_Mode mode)
            {
                // Stored first because the window choice below and the later reboot call both read
                // it.
                this.runMode = mode;

                _logger.Debug("{0} : is starting; createWindow: {1}; windowCaption: [{2}]", new object[3]
                {
                MethodBase.GetCurrentMethod().Name,
                createWindow,
                windowCaption
                });
                // When false, no window, form events or cancel delegate exist, so all UI output
                // reaches only the event subscribers a host attaches.
                if (createWindow)
                {
                    try
                    {
                        // The caption falls back to the localized resource text, and a null or
                        // empty windowCaption keeps that default.
                        string caption = Cultures.Resources.IxtelinUpdateManager;
                        _logger.Debug("{0}: Default caption is: [{1}]", MethodBase.GetCurrentMethod().Name, caption);
                        if (!string.IsNullOrEmpty(windowCaption))
                        {
                            caption = windowCaption;
                            _logger.Debug("{0}: Caption changed to: [{1}]", MethodBase.GetCurrentMethod().Name, caption);
                        }
                        System.Drawing.Icon icon = null;
                        // With no icon file given, the code looks for Ixtelin_Application.ico next
                        // to the executing assembly. A missing file leaves icon null, and the
                        // window is built without one.
                        if (string.IsNullOrEmpty(iconFile))
                            iconFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Ixtelin_Application.ico");
                        if (File.Exists(iconFile))
                            icon = System.Drawing.Icon.ExtractAssociatedIcon(iconFile);

                        // Updater mode gets the plain updater window. Installer mode gets the
                        // installer window together with the restart background image from the
                        // resources.
                        if (this.runMode == UpdateManager_Mode.Updater)
                        {
                            this.ui = UpdateWindow.GetUpdaterWindow(this, caption, icon);
                        }
                        else if (this.runMode == UpdateManager_Mode.Installer)
                        {
                            this.ui = UpdateWindow.GetInstallerWindow(this, caption, icon, Properties.Resources.updatemgr_restart_bgd);
                        }


                        // Load starts the pass, and FormClosing ends Run's short wait through mre.
                        // FormClosed ends the message loop, and the cancel delegate lets the user
                        // stop the worker thread.
                        this.ui.window.Load += new EventHandler(this.Form_Load);
                        this.ui.window.FormClosing += new FormClosingEventHandler(this.Form_Closing);
                        this.ui.window.FormClosed += new FormClosedEventHandler(this.Form_Closed);
                        this.ui.SetUserCancelledDelegate(new EventHandler(this.User_Cancelled));
                    }
                    catch (Exception ex)
                    {
                        // A failure while building the window is only logged. Construction still
                        // succeeds, but ui may then be null.
                        _logger.Debug("{0}: Could not instantiate an Updater window: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                    }
                }
            }
            #endregion
            #region PROPERTIES
            //
            // Summary:
            //     Returns the window of the UI.
            public MainWindow window
            {
                get
                {
                    // Only meaningful when the constructor created a window; otherwise ui is null.
                    return this.ui.window;
                }
            }
            #endregion

            #region PRIVATE
            //
            // Summary:
            //     Construct a status string based on aState and the updater work item details.
            //     If aState is null, the state is taken from the item's action or result.
            //
            // Returns:
            //     The constructed status string.
            private string MakeStatusString(string aState, UpdaterWorkList aList, UpdaterWorkItem anItem)
            {
                // A non-null aState is used as given. Null asks for a label derived from the
                // item's state, which is how the status is shown after each item finishes.
                if (aState == null)
                {
                    // An item with no result yet is described by its planned action, and a
                    // finished item by its outcome. An unrecognized action gives an empty label,
                    // while an unrecognized result gives the Unknown text.
                    if (anItem.UpdateResult == UpdaterWorkResult.kNone)
                    {
                        switch (anItem.UpdateAction)
                        {
                            case UpdaterWorkAction.kNone:
                                aState = Cultures.Resources.None;
                                break;
                            case UpdaterWorkAction.kInstall:
                                aState = Cultures.Resources.Installing;
                                break;
                            case UpdaterWorkAction.kUpdate:
                                aState = Cultures.Resources.Updating;
                                break;
                            case UpdaterWorkAction.kSkip:
                                aState = Cultures.Resources.Skipping;
                                break;
                            default:
                                aState = "";
                                break;
                        }
                    }
                    else
                    {
                        switch (anItem.UpdateResult)
                        {
                            case UpdaterWorkResult.kCompleted:
                                aState = Cultures.Resources.Completed;
                                break;
                            case UpdaterWorkResult.kSkipped:
                                aState = Cultures.Resources.Skipped;
                                break;
                            case UpdaterWorkResult.kDownloadFailed:
                                aState = Cultures.Resources.DownloadFailed;
                                break;
                            case UpdaterWorkResult.kInstallFailed:
                                aState = Cultures.Resources.InstallationFailed;
                                break;
                            case UpdaterWorkResult.kFailed:
                                aState = Cultures.Resources.Failed;
                                break;
                            default:
                                aState = Cultures.Resources.Unknown;
                                break;
                        }
                    }
                }
                // Falls back to the internal Name only when DisplayName is exactly the empty
                // string.
                string itemName = "" != anItem.UpdateItem.DisplayName ? anItem.UpdateItem.DisplayName : anItem.UpdateItem.Name;
                // The counter names the item in progress, one past those already completed. For
                // example, with 2 of 5 completed and the Downloading text as aState, the status
                // reads "3 of 5 : <Downloading text> [item name]".
                return string.Format("{0} of {1} : {2} [{3}]", aList.UpdatesCompleted + 1, aList.UpdatesRequired, aState, itemName);
            }

            /// <summary>
            /// Expands variables in a path through SpecialFolder.ExpandVariables. If that throws,
            /// the error is logged and the input comes back unchanged, so callers get the raw path
            /// rather than an exception.
            /// </summary>
            private string ExpandPath(string inPath)
            {
                string expandedPath = inPath;
                try
                {
                    expandedPath = SpecialFolder.ExpandVariables(inPath);
                    _logger.Debug("{0}: {1} expanded to {2}", new object[3]
                    {
                 MethodBase.GetCurrentMethod().Name,
                 inPath,
                 expandedPath
                    });
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
                return expandedPath;
            }
            //
            // Summary:
            //     Start a new process assuming a new instance of the caller.
            private void LaunchCallerToReload()
            {
                // Any failure while building the arguments or launching is logged and swallowed,
                // so the worker's final block still goes on to close the window and exit.
                try
                {
                    UpdaterWorkList current = UpdaterWorkList.Current;
                    string callerToReload = current.CallerToReload;
                    string args = "";

                    // Cancellation takes precedence over a declined elevation. Both replace the
                    // real overall result with a fixed word after -update_completed, and both add
                    // -update_cancelled.
                    if (userCancelledUpdate)
                    {
                        args += " -update_cancelled";
                        args += " -update_completed " + "Cancelled";
                    }
                    else if (userDeclinedUAC)
                    {
                        args += " -update_cancelled";
                        args += " -update_completed " + "Declined_UAC";
                    }
                    else
                    {
                        // In the normal case the overall UpdateResult is passed by its enum name.
                        args = args + " -update_completed " + current.UpdateResult.ToString();
                    }

                    _logger.Debug("{0}: CallerToReloadArguments: Prepending [{1}] to [{2}]", new object[3]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  args,
                  current.CallerToReloadArguments
                    });
                    // The result flags come first, followed by the caller's own arguments. For a
                    // normal pass with CallerToReloadArguments "-a" and "b", args becomes "
                    // -update_completed <result> -a b", including the leading space.
                    args = args + " " + string.Join(" ", current.CallerToReloadArguments);
                    _logger.Debug("{0}: CallerToReloadArguments: [{1}]", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  args
                    });
                    // Uses the same launcher as LaunchApp, but with an empty working folder and
                    // both trailing flags false.
                    Utilities.LaunchApp(callerToReload, args, "", false, false);
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            /// <summary>
            /// Parses an exit code written either in hex with a case-insensitive 0x prefix or as a
            /// plain number, so "0x1F" gives 31 and "42" gives 42. When parsing fails, TryParse
            /// sets rebootExitCode to 0 and the method returns false. A null code throws, and
            /// LaunchApp's catch turns that into a false result.
            /// </summary>
            private bool getRebootCode(string code, out int rebootExitCode)
            {
                if (code.ToLower().StartsWith("0x"))
                {
                    return int.TryParse(code.Substring(2), NumberStyles.HexNumber, null, out rebootExitCode);
                }
                return int.TryParse(code, NumberStyles.Number, null, out rebootExitCode);
            }

            /// <summary>
            /// Runs an installer file and reports whether it succeeded. Exit code 0 and the reboot
            /// exit code both count as success, and the reboot code also marks the item
            /// RebootRequired. Any exception is logged and gives false.
            /// </summary>
            private bool LaunchApp(IxtelinUpdate itemUpdate)
            {
                bool success = false;
                try
                {
                    // The reboot code comes from the item first, then from the kRestartExitCode
                    // resource, then from this built-in value. The value is assigned again inside
                    // the if because a failed TryParse sets the out variable to 0, which would
                    // otherwise replace the fallback.
                    int rebootExitCode = 45063;
                    if (!this.getRebootCode(itemUpdate.InstallerRebootExitCode, out rebootExitCode) &&
                        !this.getRebootCode(Properties.Resources.kRestartExitCode, out rebootExitCode))
                        rebootExitCode = 45063;
                    string fileName = itemUpdate.FileName;
                    _logger.Debug("{0}: Install app: {1}", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  fileName
                    });
                    _logger.Debug("{0}: Install args: {1}", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  itemUpdate.InstallerArguments
                    });
                    //Hide Update Manager before the Installer Start
                    _logger.Debug("{0}: HideUpdateManager: {1}; ", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  itemUpdate.HideUpdateManager
                    });
                    // Hiding lets the installer's own UI be seen. InstallUpdate's finally block
                    // shows the window again, whatever the outcome.
                    if (itemUpdate.HideUpdateManager)
                        this.HideWindow(this, new EventArgs());

                    // The installer runs with its own folder as the working directory. A relative
                    // file name resolves against the current directory through FileInfo.
                    FileInfo fileInfo = new FileInfo(fileName);
                    string folderName = fileInfo.Directory.FullName;
                    RzProcess rzProcess = Utilities.LaunchApp(fileName, itemUpdate.InstallerArguments, folderName, itemUpdate.AdminPrivilegeRequired, true);
                    
                    _logger.Debug("{0}: Returned from [{1}] with exit code: {2}; ", new object[3]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  fileName,
                  rzProcess.ExitCode
                    });
                    // For example, with a reboot code of 7, an installer that exits with 7
                    // succeeds and sets RebootRequired, exit code 0 succeeds without it, and exit
                    // code 1 fails the item.
                    success = rzProcess.ExitCode == 0 || rzProcess.ExitCode == rebootExitCode;
                    if (success)
                    {
                        if (rzProcess.ExitCode == rebootExitCode)
                        {
                            _logger.Debug("{0}: Reboot triggered via exit code.", new object[1]
                            {
                          MethodBase.GetCurrentMethod().Name
                            });
                            itemUpdate.RebootRequired = true;
                        }
                        else if ("Synapse.ini" == itemUpdate.InstallerRebootExitCode)
                        {
                            // This branch applies when InstallerRebootExitCode holds the name
                            // Synapse.ini instead of a number. The item's own parse above then
                            // fails and the resource or fallback code applies. After an exit code
                            // of 0, the reboot flag is taken from
                            // GetPrivateProfile.SynapseGetReboot.
                            itemUpdate.RebootRequired = GetPrivateProfile.SynapseGetReboot();
                            _logger.Debug("{0}: Reboot flag read from file: ({1}).", new object[2]
                            {
                          MethodBase.GetCurrentMethod().Name,
                          itemUpdate.RebootRequired
                            });
                        }
                        else
                        {
                            // Otherwise RebootRequired keeps whatever value the item already had.
                            _logger.Debug("{0}: Reboot required: {1}", new object[2]
                            {
                          MethodBase.GetCurrentMethod().Name,
                          itemUpdate.RebootRequired
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: Failed. {1}", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  ex
                    });
                }
                return success;
            }
            #endregion

            #region PUBLIC
            //
            // Summary:
            //     Runs the module update routine.
            //     This method does the bulk of the UI logic;
            //     Everything that you see from the moment the UI is created in the Intialize() method is called in this method.
            public void Run()
            {
                // The update work runs on its own thread, separate from the UI thread
                this.RUMThread = new Thread(new ParameterizedThreadStart(delegate (object o)
                {
                    {
                        // Run the update thread in the culture of the main client
                        System.Globalization.CultureInfo culture = Ixtelin.Emily.Common.CLocalization.getInstance().getCulture();
                        // Resource lookups on this thread, and the culture later handed to
                        // RebootSystem, both use CurrentUICulture. It is therefore copied from the
                        // client before any text is shown.
                        System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

                        // Reset so that only items installed in this pass can request a reboot.
                        this.restartRequired = false;
                        try
                        {
                            _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, "Starting");
                            // Each of these calls raises its event synchronously on this worker
                            // thread. Subscribers that touch WinForms controls must marshal to the
                            // UI thread themselves.
                            this.ShowWindow(this, new EventArgs());
                            this.SetProgressWaiting(this, new ProgressWaitingEventArgs(true));
                            this.SetStatus(this, new StatusEventArgs(Cultures.Resources.Preparing));
                            this.SetProgressInfo(this, new ProgressInfoEventArgs(Cultures.Resources.LABEL_PROGRESS_INFO));
                            UpdaterWorkList current = UpdaterWorkList.Current;
                            // The overall result is reset before any work, so a stale value is not
                            // passed on to the relaunched caller.
                            current.UpdateResult = UpdaterOverallResult.kNone;
                            // Only a positive count leads to downloads. This also keeps
                            // SetDownloadProgress from dividing by zero, since it is reached only
                            // from downloads.
                            if (current.UpdatesRequired > 0)
                            {
                                _logger.Debug("{0}: Got work list with {1} required updates", MethodBase.GetCurrentMethod().Name, current.UpdatesRequired);
                                this.SetProgressWaiting(this, new ProgressWaitingEventArgs(false));
                                this.SetProgress(this, new ProgressEventArgs(0));
                                // The order matters: the download folder is prepared and elevation
                                // is settled before any item is fetched. A declined elevation
                                // skips both the installs and InstallationCompleted.
                                this.PrepareDownloadFolder();
                                this.CheckForInstallersRequiringAdminPrivileges(current);
                                if (!this.userDeclinedUAC)
                                {
                                    this.DownloadAndInstallEachItem(current);
                                    // Reached only when elevation was not declined, whether the
                                    // loop ran to the end or stopped at the first failed item.
                                    current.InstallationCompleted();
                                }
                                this.SetProgress(this, new ProgressEventArgs(100));
                                this.SetStatus(this, new StatusEventArgs(Cultures.Resources.AllUpdatesCompleted));
                                // Leaves the final status on screen for up to one second.
                                // Form_Closing sets mre, which ends the wait early.
                                this.mre.WaitOne(1000);
                            }
                            else
                            {
                                _logger.Debug("{0}: Got work list with {1} required updates", MethodBase.GetCurrentMethod().Name, current.UpdatesRequired);
                                this.SetProgressWaiting(this, new ProgressWaitingEventArgs(false));
                                this.SetProgress(this, new ProgressEventArgs(100));
                                this.SetStatus(this, new StatusEventArgs(Cultures.Resources.NothingToDo));
                                this.mre.WaitOne(1000);
                                // With nothing to install, completion is still recorded, after the
                                // pause.
                                current.InstallationCompleted();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Also receives the ThreadAbortException raised when the user cancels.
                            // The finally block below runs in every case.
                            _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex);
                        }
                        finally
                        {
                            // Cleanup runs in a fixed order. The window is hidden, a reboot is
                            // attempted when one is needed, and the elevated helper is ended. Only
                            // when no reboot is needed is the caller relaunched. The window is
                            // then closed and the process exits with code 0, even after a failure
                            // or cancellation.
                            this.HideWindow(this, new EventArgs());
                            if (restartRequired)
                            {
                                try
                                {
                                    // A failed reboot is only logged. The caller is still not
                                    // relaunched, because restartRequired stays true.
                                    Utilities.RebootSystem(this.runMode, Thread.CurrentThread.CurrentUICulture);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Debug("{0}: Reboot failed [{1}]", MethodBase.GetCurrentMethod().Name, ex.ToString());
                                }
                            }
                            // Ensures the helper started for admin-only items does not outlive
                            // this pass.
                            if (this.adminSubProcess != null)
                            {
                                if (!this.adminSubProcess.HasExited)
                                    this.adminSubProcess.Kill();
                                this.adminSubProcess = null;
                            }
                            if (!this.restartRequired)
                                this.LaunchCallerToReload();
                            this.CloseWindow(this, new EventArgs());
                            // Application.Exit ends the message loop. Environment.Exit then ends
                            // the whole process from this worker thread.
                            Application.Exit();
                            Environment.Exit(0);
                        }
                    }
                }));

                // The label is built from RUMThread's own ManagedThreadId, which is read before
                // the thread starts.
                RUMThread.Name = string.Format("RUMThread (Parent ID: {0})", RUMThread.ManagedThreadId);
                // Start returns at once, so Run does not wait for the update to finish and
                // Form_Load returns promptly.
                RUMThread.Start(this);
            }
            //
            // Summary:
            //     Cleans up and recreates the DownloadFolder when the setting asks for it
            private void PrepareDownloadFolder()
            {
                try
                {
                    // When the setting is off, the folder is used as it is, including any files
                    // left from earlier passes.
                    if (Properties.Settings.Default.CleanupDownloadFolder)
                    {

                        string path = this.DownloadFolder;
                        // Deleting recursively first means every download lands in a fresh, empty
                        // folder.
                        if (Directory.Exists(path))
                            Directory.Delete(path, true);
                        if (!Directory.Exists(path))
                            Directory.CreateDirectory(path);
                        // The exception thrown below is caught by this method's own handler. A
                        // folder that cannot be created is therefore logged, and Run carries on.
                        if (Directory.Exists(path))
                            return;
                        _logger.Debug("{0}: Could not find/create download path: [{1}]", MethodBase.GetCurrentMethod().Name, path);
                        throw new DirectoryNotFoundException("Could not create: " + path);
                    }
                    
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: Failed to cleanup download folder. [{1}]", MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
            }

            //
            // Summary:
            //     If the current user is not an administrator and any pending item in wl
            // requires admin privileges, launches an elevated Update Manager process.
            //
            // Parameters:
            //   wl:
            //     work list.
            private void CheckForInstallersRequiringAdminPrivileges(UpdaterWorkList wl)
            {
                // Reset on every call so that an earlier decline does not carry into this pass.
                this.userDeclinedUAC = false;
                // An administrator can run every installer directly, so no helper process is
                // needed.
                if (Utilities.IsAnAdministrator())
                    return;
                bool adminRequired = false;
                foreach (UpdaterWorkItem work in wl.WorkList)
                {
                    // Only items that will actually be installed or updated are checked. kNone and
                    // kSkip items are ignored even when they require admin rights.
                    if (work.UpdateAction != UpdaterWorkAction.kNone && work.UpdateAction != UpdaterWorkAction.kSkip)
                    {
                        _logger.Debug("{0}: Checking {1} for admin privileges required: {2}", new object[3]
                        {
                      MethodBase.GetCurrentMethod().Name,
                      work.UpdateItem.Name,
                      work.UpdateItem.AdminPrivilegeRequired
                        });
                        if (work.UpdateItem.AdminPrivilegeRequired)
                        {
                            adminRequired = true;
                            // One admin-only item is enough, so the scan stops at the first one
                            // found.
                            break;
                        }
                    }
                }
                if (!adminRequired)
                    return;
                try
                {
                    // Builds the command line for a second instance of this executable: -admin
                    // followed by Utilities.RUMNamedPipeName, then -project followed by the
                    // current storage project. The started process is also stored in
                    // Utilities.AdminHelper.
                    string args = "-admin " + Utilities.RUMNamedPipeName;
                    string adminArgs = args + " -project " + Singleton<MainStorage>.Instance.Project.ToString();
                    ProcessStartInfo processStartInfo = Utilities.MakeProcessStartInfo(Util.GetProcessExeName(), adminArgs, "", true);
                    this.adminSubProcess = Utilities.AdminHelper = Process.Start(processStartInfo);
                    // A null process, or one that has already exited, counts as a failed launch
                    // and cancels all updates.
                    if (this.adminSubProcess != null && !this.adminSubProcess.HasExited)
                        return;
                    _logger.Debug("{0}: Failed to launch elevated Update Manager process; cancel all updates", new object[1]
                    {
                  MethodBase.GetCurrentMethod().Name
                    });
                    this.userDeclinedUAC = true;
                }
                catch (Win32Exception ex)
                {
                    // A Win32Exception from Process.Start, such as one from a refused elevation
                    // prompt, is treated like any other launch failure and cancels every update.
                    _logger.Debug("{0}: Failed to launch elevated Update Manager process; cancel all updates [{1}]", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message
                    });
                    this.userDeclinedUAC = true;
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: Failed to launch elevated Update Manager process; cancel all updates [{1}]", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  ex.ToString()
                    });
                    this.userDeclinedUAC = true;
                }
            }

            //
            // Summary:
            //     This method sorts each workitem inside the wl worklist according to installation
            // priority. It then proceeds to download and install each item in the sorted list,
            // stopping at the first item that fails.
            //
            // Parameters:
            //   wl:
            //     method needs a work list.
            private void DownloadAndInstallEachItem(UpdaterWorkList wl)
            {
                // OrderBy sorts by ascending priority and is stable. Priorities 2, 1, 1 therefore
                // run as the two priority-1 items in list order, followed by the priority-2 item.
                IOrderedEnumerable<UpdaterWorkItem> sortedItems = wl.WorkList.OrderBy(w => w.UpdateItem.InstallationPriority);
                bool downloaded = false;
                bool installed = false;
                foreach (UpdaterWorkItem item in sortedItems)
                {
                    _logger.Debug("{0}: Working on -- Name: {1}; Action: {2}; Priority: {3}", new object[4]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  item.UpdateItem.Name,
                  item.UpdateAction,
                  item.UpdateItem.InstallationPriority
                    });
                    // Only install and update actions are downloaded. Every other action reaching
                    // the else branch below is recorded as skipped.
                    if (item.UpdateAction == UpdaterWorkAction.kInstall || item.UpdateAction == UpdaterWorkAction.kUpdate)
                    {
                        this.SetStatus(this, new StatusEventArgs(this.MakeStatusString(Cultures.Resources.Downloading, wl, item)));
                        _logger.Debug("{0}: Downloading {1}", new object[2]
                        {
                      MethodBase.GetCurrentMethod().Name,
                      item.UpdateItem.Name
                        });
                        // A failed download marks the item kDownloadFailed, and no install is
                        // attempted.
                        downloaded = this.DownloadUpdate(item.UpdateItem);
                        if (downloaded)
                        {
                            this.SetStatus(this, new StatusEventArgs(this.MakeStatusString(Cultures.Resources.Installing, wl, item)));
                            _logger.Debug("{0}: Installing {1}", new object[2]
                            {
                          MethodBase.GetCurrentMethod().Name,
                          item.UpdateItem.Name
                            });
                            installed = this.InstallUpdate(item.UpdateItem);
                            if (installed)
                            {
                                item.UpdateResult = UpdaterWorkResult.kCompleted;
                                // A single item that needs a reboot makes the whole pass end in a
                                // reboot instead of relaunching the caller.
                                if (item.UpdateItem.RebootRequired)
                                    this.restartRequired = true;
                            }
                            else
                            {
                                _logger.Debug("{0}: {1}", new object[2]
                                {
                              MethodBase.GetCurrentMethod().Name,
                              "Installation failed"
                                });
                                item.UpdateResult = UpdaterWorkResult.kInstallFailed;
                            }
                        }
                        else
                        {
                            _logger.Debug("{0}: {1}", new object[2]
                            {
                          MethodBase.GetCurrentMethod().Name,
                          "Download failed"
                            });
                            item.UpdateResult = UpdaterWorkResult.kDownloadFailed;
                        }
                        // Passing null makes MakeStatusString describe the result just stored on
                        // the item.
                        this.SetStatus(this, new StatusEventArgs(this.MakeStatusString(null, wl, item)));
                        _logger.Debug("{0}: Result of {1} was {2}", new object[3]
                        {
                      MethodBase.GetCurrentMethod().Name,
                      item.UpdateItem.Name,
                      item.UpdateResult
                        });
                        if (item.UpdateAction == UpdaterWorkAction.kInstall || item.UpdateAction == UpdaterWorkAction.kUpdate)
                        {
                            // The loop stops at the first failed item, before ItemCompleted is
                            // called. The failed item is not counted as completed, and later items
                            // are never visited, so they keep their current action and result.
                            if (!downloaded || !installed)
                                break;
                        }
                        // Only items that both downloaded and installed reach this call.
                        wl.ItemCompleted(item);
                    }
                    else
                    {
                        _logger.Debug("{0}: Skipping {1}", new object[2]
                        {
                      MethodBase.GetCurrentMethod().Name,
                      item.UpdateItem.Name
                        });
                        // Items that reach this branch are recorded as skipped, whatever action
                        // they had.
                        item.UpdateAction = UpdaterWorkAction.kSkip;
                        item.UpdateResult = UpdaterWorkResult.kSkipped;
                    }
                }
            }
            //
            // Summary:
            //     File location where update module files are kept.
            private string DownloadFolder
            {
                get
                {
                    // The Downloads subfolder of the folder described by updaterSpec.
                    // PrepareDownloadFolder cleans it and DownloadUpdate passes it to the storage
                    // download call.
                    return Path.Combine(updaterSpec.FolderName, "Downloads");
                }
            }
            //
            // Summary:
            //     Called when the download progress changes.
            //
            // Parameters:
            //   sender:
            //     The download source.
            //
            //   args:
            //     New DownloadProgressChangedEventHandlerArgs with size updates.
            private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs args)
            {
                IxtelinDownloadDetails userState = (IxtelinDownloadDetails)args.UserState;
                _logger.Debug("{0}: Downloaded {1} of {2} bytes. {3} %", new object[4]
                {
              MethodBase.GetCurrentMethod().Name,
              args.BytesReceived,
              args.TotalBytesToReceive,
              args.ProgressPercentage
                });
                // The current file's raw percentage is converted to overall progress by
                // SetDownloadProgress.
                this.SetDownloadProgress(this, new ProgressEventArgs(args.ProgressPercentage));
            }
            //
            // Summary:
            //     Downloads the update based in the IxtelinUpdate object parameter.
            //
            // Parameters:
            //   itemUpdate:
            //     The module update.
            //
            // Returns:
            //     true if the download completes successfully, otherwise false.
            private bool DownloadUpdate(IxtelinUpdate itemUpdate)
            {
                // Stays empty unless the storage call fills it, and the empty string is the
                // failure signal below.
                string downloadedFile = "";
                bool success = false;
                try
                {
                    string localPath = this.DownloadFolder;
                    _logger.Debug("{0}: Begin -- URL: {1}; localPath: {2}", new object[3]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  itemUpdate.DownloadURL,
                  localPath
                    });
                    // The download bar leaves waiting mode while the download call runs and
                    // returns to waiting once the call has returned.
                    this.SetDownloadProgressWaiting(this, new ProgressWaitingEventArgs(false));
                    // The local file path comes back through the ref argument and is read right
                    // after the call.
                    Singleton<MainStorage>.Instance.DownloadUpdateAsync(itemUpdate, localPath, ref downloadedFile, new DownloadProgressChangedEventHandler(this.DownloadProgressCallback));
                    this.SetDownloadProgressWaiting(this, new ProgressWaitingEventArgs(true));
                    // FileName is stored even when it is empty. InstallUpdate, ExpandPath and
                    // LaunchApp read the file location from the item.
                    itemUpdate.FileName = downloadedFile;
                    success = downloadedFile != "";
                    _logger.Debug("{0}: Complete -- downloadedFile: {1}", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  downloadedFile
                    });
                    return success;
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: {1} -- {2}", new object[3]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  "Download failed",
                  ex
                    });
                    // Any exception yields false, so DownloadAndInstallEachItem marks the item
                    // kDownloadFailed.
                    return success;
                }
            }
            //
            // Summary:
            //     Installs the module based on whether it is an executable file or a compressed
            // file.
            //
            // Parameters:
            //   itemUpdate:
            //     The module being installed.
            //
            // Returns:
            //     True if the installation was successful.
            private bool InstallUpdate(IxtelinUpdate itemUpdate)
            {
                // Stays false for an unsupported compression type, a failed extraction or any
                // exception, which marks the item kInstallFailed.
                bool installed = false;
                try
                {
                    _logger.Debug("{0}: Module type: {1}", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  itemUpdate.ModuleType
                    });
                    _logger.Debug("{0}: Install type: {1}", new object[2]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  itemUpdate.InstallerType
                    });
                    // Branches on InstallerType. Executable runs the downloaded file, and
                    // Compressed extracts it and may then run something from inside it. Any other
                    // type is treated as installed without doing anything.
                    if (itemUpdate.InstallerType != "Executable")
                    {
                        if (itemUpdate.InstallerType == "Compressed")
                        {
                            try
                            {
                                // Only zip archives are handled, compared case-insensitively with
                                // the invariant culture. Any other type is logged and leaves
                                // installed false.
                                if (itemUpdate.CompressedType.ToLower(CultureInfo.InvariantCulture).Equals("zip"))
                                {
                                    // With neither an extract path nor an app to launch there is
                                    // nothing to do, and the else branch counts the item as
                                    // installed.
                                    if ("" != itemUpdate.CompressedExtractPath || "" != itemUpdate.CompressedLaunchApp)
                                    {
                                        object obj = new object();
                                        // Either path may contain variables. An expansion failure
                                        // leaves the path as given.
                                        string inPath = this.ExpandPath(itemUpdate.FileName);
                                        string outPath = this.ExpandPath(itemUpdate.CompressedExtractPath);
                                        // An empty extract path, which is allowed when only a
                                        // launch app is set, falls back to
                                        // RzUpdater\CompressionExtraction under the temp folder.
                                        if ("" == outPath)
                                            outPath = Path.Combine(Path.GetTempPath(), "RzUpdater", "CompressionExtraction");
                                        // Old contents are removed so that files from an earlier
                                        // extraction cannot mix with this one. A failed delete is
                                        // only logged, and extraction still proceeds.
                                        if (Directory.Exists(outPath))
                                        {
                                            _logger.Debug("{0}: Destination path [{1}] exists, deleting it for a clean extraction", new object[2]
                                            {
                                          MethodBase.GetCurrentMethod().Name,
                                          outPath
                                            });
                                            try
                                            {
                                                Directory.Delete(outPath, true);
                                                _logger.Debug("{0}: [{1}] was deleted successfully", new object[2]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              outPath
                                                });
                                            }
                                            catch (Exception ex)
                                            {
                                                _logger.Debug("{0}: Failed to delete [{1}]; [{2}]", new object[3]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              outPath,
                                              ex.ToString()
                                                });
                                            }
                                        }
                                        try
                                        {
                                            _logger.Debug("{0}: Creating destination path [{1}]", new object[2]
                                            {
                                          MethodBase.GetCurrentMethod().Name,
                                          outPath
                                            });
                                            // A failure to create the folder is only logged, and
                                            // extraction is still attempted.
                                            Directory.CreateDirectory(outPath);
                                            _logger.Debug("{0}: A new copy of [{1}] was created successfully", new object[2]
                                            {
                                          MethodBase.GetCurrentMethod().Name,
                                          outPath
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Debug("{0}: Failed to create [{1}]; [{2}]", new object[3]
                                            {
                                          MethodBase.GetCurrentMethod().Name,
                                          outPath,
                                          ex.ToString()
                                            });
                                        }
                                        _logger.Debug("{0}: Unzip from srcPath: [{1}] to dstPath: [{2}]", new object[3]
                                        {
                                      MethodBase.GetCurrentMethod().Name,
                                      inPath,
                                      outPath
                                        });
                                        bool extracted = false;
                                        lock (obj)
                                        {
                                            try
                                            {
                                                _logger.Debug("{0}: Reading [{1}]", new object[2]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              inPath
                                                });
                                                using (ZipFile zip = ZipFile.Read(inPath))
                                                {
                                                _logger.Debug("{0}: Extracting to [{1}]", new object[2]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              outPath
                                                });
                                                // Existing files are overwritten silently, so
                                                // leftovers from a failed delete do not stop
                                                // extraction.
                                                zip.ExtractAll(outPath, ExtractExistingFileAction.OverwriteSilently);
                                                }
                                                _logger.Debug("{0}: Extraction completed successfully", new object[1]
                                                {
                                              MethodBase.GetCurrentMethod().Name
                                                });
                                                extracted = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                _logger.Debug("{0}: Failed to extract file: {1}", new object[2]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              ex
                                                });
                                            }
                                        }
                                        // A failed extraction leaves installed false, and no app
                                        // is launched.
                                        if (extracted)
                                        {
                                            if ("" != itemUpdate.CompressedLaunchApp)
                                            {
                                                _logger.Debug("{0}: Found app to launch in compressed file: [{1}]", new object[2]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              itemUpdate.CompressedLaunchApp
                                                });
                                                // The app is resolved inside the extraction folder.
                                                // FileName and InstallerArguments on the item are
                                                // replaced before LaunchApp reads them.
                                                itemUpdate.FileName = Path.Combine(outPath, itemUpdate.CompressedLaunchApp);
                                                itemUpdate.InstallerArguments = itemUpdate.CompressedLaunchAppArguments;
                                                installed = this.LaunchApp(itemUpdate);
                                            }
                                            else
                                            {
                                                installed = true;
                                                _logger.Debug("{0}: No app to launch. Compressed file extracted to: [{1}]", new object[2]
                                                {
                                              MethodBase.GetCurrentMethod().Name,
                                              itemUpdate.CompressedExtractPath
                                                });
                                            }
                                        }
                                        else
                                        {
                                            _logger.Debug("{0}: Failed to decompress [{1}] to [{2}]", new object[3]
                                            {
                                          MethodBase.GetCurrentMethod().Name,
                                          inPath,
                                          outPath
                                            });
                                        }
                                    }
                                    else
                                    {
                                        installed = true;
                                        _logger.Debug("{0}: No action requested: CompressedExtractPath and CompressedLaunchApp are blank", new object[1]
                                        {
                                      MethodBase.GetCurrentMethod().Name
                                        });
                                    }
                                }
                                else
                                {
                                    _logger.Debug("{0}: Compression type [{1}] is not supported", new object[2]
                                    {
                                  MethodBase.GetCurrentMethod().Name,
                                  itemUpdate.CompressedType
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Debug("{0}: {1}", new object[2]
                                {
                              MethodBase.GetCurrentMethod().Name,
                              ex
                                });
                            }
                        }
                        else
                        {
                            _logger.Debug("{0}: Update Manager does not handle install type: {1} at this time.", new object[2]
                            {
                          MethodBase.GetCurrentMethod().Name,
                          itemUpdate.InstallerType
                            });
                            // Unrecognized installer types count as success, so they never stop
                            // the pass.
                            installed = true;
                        }
                    }
                    else
                    {
                        // A Configurator executable with no arguments gets /S. Any other module
                        // with empty arguments runs with none.
                        if (itemUpdate.InstallerArguments == "" && itemUpdate.ModuleType == "Configurator")
                            itemUpdate.InstallerArguments = "/S";
                        installed = this.LaunchApp(itemUpdate);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: {1} -- {2}", new object[3]
                    {
                  MethodBase.GetCurrentMethod().Name,
                  "Update/Install failed",
                  ex
                    });
                }
                finally
                {
                    // Restores the window that LaunchApp may have hidden, whether the install
                    // succeeded, failed or threw.
                    this.ShowWindow(this, new EventArgs());
                }
                return installed;
            }
            #endregion

            #region Delegates
            //
            // Summary:
            //     Shows the UI window.
            public event EventHandler ShowEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void ShowWindow(object sender, EventArgs e)
            {
                // The delegate is copied to a local before the null check, so a handler removed on
                // another thread between the check and the call cannot cause a null invocation.
                // With no subscribers, nothing happens. The other raise methods below follow the
                // same pattern.
                EventHandler eventHandler = this.ShowEventHandler;
                if (eventHandler == null)
                    return;
                eventHandler(sender, e);
            }
            //
            // Summary:
            //     Hides the UI window.
            public event EventHandler HideEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void HideWindow(object sender, EventArgs e)
            {
                // Raised by LaunchApp before an installer whose item asks to hide the window, and
                // again in Run's final block.
                EventHandler eventHandler = this.HideEventHandler;
                if (eventHandler == null)
                    return;
                eventHandler(sender, e);
            }
            //
            // Summary:
            //     Closes the UI window.
            public event EventHandler CloseEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void CloseWindow(object sender, EventArgs e)
            {
                // Raised last in Run's final block, just before Application.Exit and
                // Environment.Exit.
                EventHandler eventHandler = this.CloseEventHandler;
                if (eventHandler == null)
                    return;
                eventHandler(sender, e);
            }
            //
            // Summary:
            //     Displays the status string.
            public event EventHandler<StatusEventArgs> SetStatusEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void SetStatus(object sender, StatusEventArgs e)
            {
                // Receives the fixed texts from Run and the per-item texts built by
                // MakeStatusString.
                EventHandler<StatusEventArgs> statusEventHandler = this.SetStatusEventHandler;
                if (statusEventHandler == null)
                    return;
                statusEventHandler(sender, e);
            }
            //
            // Summary:
            //     Displays the progress bar when used.
            public event EventHandler<ProgressEventArgs> SetProgressEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void SetProgress(object sender, ProgressEventArgs e)
            {
                // Run sends 0 before the first item and 100 at the end. SetDownloadProgress raises
                // this same event with the overall value.
                EventHandler<ProgressEventArgs> progressEventHandler = this.SetProgressEventHandler;
                if (progressEventHandler == null)
                    return;
                progressEventHandler(sender, e);
            }
            //
            // Summary:
            //     Displays the progress information.
            public event EventHandler<ProgressInfoEventArgs> SetProgressInfoEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void SetProgressInfo(object sender, ProgressInfoEventArgs e)
            {
                // Raised once at the start of Run with the progress info label.
                EventHandler<ProgressInfoEventArgs> progressInfoEventHandler = this.SetProgressInfoEventHandler;
                if (progressInfoEventHandler == null)
                    return;
                progressInfoEventHandler(sender, e);
            }
            //
            // Summary:
            //     Signals that the UI window is busy in some waiting operation.
            public event EventHandler<ProgressWaitingEventArgs> SetProgressWaitingEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void SetProgressWaiting(object sender, ProgressWaitingEventArgs e)
            {
                // Run turns waiting on while preparing and turns it off once the number of
                // required updates is known.
                EventHandler<ProgressWaitingEventArgs> progressWaitingEventHandler = this.SetProgressWaitingEventHandler;
                if (progressWaitingEventHandler == null)
                    return;
                progressWaitingEventHandler(sender, e);
            }
            //
            // Summary:
            //     Relates to the download progress bar; the download percentage is turned into
            // overall progress and passed to the progress bar handler.
            public event EventHandler<ProgressEventArgs> SetDownloadProgressEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void SetDownloadProgress(object sender, ProgressEventArgs e)
            {
                // Reads SetProgressEventHandler, so download progress moves the main progress bar.
                EventHandler<ProgressEventArgs> progressEventHandler = this.SetProgressEventHandler;
                UpdaterWorkList current = UpdaterWorkList.Current;
                // Each required item gets an equal share of 100. With 4 required, 1 completed and
                // the current file at 50%, step is 25 and the result is 25 + 12.5 = 37.5, which
                // truncates to 37.
                double step = 100.0 / current.UpdatesRequired;
                int progress = (int)(step * current.UpdatesCompleted + step * (e.Progress / 100.0));
                // Clamped to the range 0 to 100, in case the completed count or the percentage
                // goes past its expected range.
                progress = Math.Max(progress, 0);
                progress = Math.Min(progress, 100);

                _logger.Debug("DownloadProgress: {0} / {1} : {2}%  (Progress: {3}%)", new object[]
                {
                  current.UpdatesCompleted + 1,
                  current.UpdatesRequired,
                  e.Progress,
                  progress
                });

                // The caller's event args object is changed in place, so it carries the overall
                // value instead of the file's percentage.
                e.Progress = progress;
                if (progressEventHandler == null)
                    return;
                progressEventHandler(sender, e);
            }
            //
            // Summary:
            //     Signals that the UI window is busy in some waiting operation related
            // to the download progress bar.
            public event EventHandler<ProgressWaitingEventArgs> SetDownloadProgressWaitingEventHandler;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void SetDownloadProgressWaiting(object sender, ProgressWaitingEventArgs e)
            {
                // DownloadUpdate turns this off before the storage call and back on after it.
                EventHandler<ProgressWaitingEventArgs> progressWaitingEventHandler = this.SetDownloadProgressWaitingEventHandler;
                if (progressWaitingEventHandler == null)
                    return;
                progressWaitingEventHandler(sender, e);
            }
            //
            // Summary:
            //     Asks the user to confirm the cancellation and stops the update thread.
            private void User_Cancelled(object sender, EventArgs e)
            {
                _logger.Debug("User is requesting we cancel the update process");
                // The dialog runs on the UI thread while the worker keeps going. Only a Yes answer
                // stops it.
                DialogResult dialogResult = MessageBox.Show(Cultures.Resources.kConfirmCancel, Cultures.Resources.kCancel, MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    // Set before the abort, so the worker's final block sees it and relaunches the
                    // caller with -update_cancelled.
                    userCancelledUpdate = true;
                    // Aborting the update thread runs its cleanup block
                    this.RUMThread.Abort();
                }
            }
            //
            // Summary:
            //     Runs when the UI window is loaded.
            private void Form_Load(object sender, EventArgs e)
            {
                _logger.Debug("Application_Startup");
                if (this.running)
                    return;
                this.running = true;
                // Run only starts the worker and returns, so Load finishes and the window stays
                // responsive.
                this.Run();
            }
            //
            // Summary:
            //     Handles when the window is about to close.
            private void Form_Closing(object sender, FormClosingEventArgs e)
            {
                // Ends Run's one-second wait, so closing the window does not hold up the worker's
                // shutdown.
                this.mre.Set();
            }
            //
            // Summary:
            //     Exits the application when the UI window closes.
            private void Form_Closed(object sender, FormClosedEventArgs e)
            {
                // Ending the message loop does not stop the worker, which is a foreground thread.
                // The worker exits the process from its own final block.
                Application.Exit();
            }
            #endregion

            /// <summary>
            /// Shared by all instances: common user preference, the core project and the
            /// ProductUpdates folder. DownloadFolder is built from its FolderName.
            /// </summary>
            private static StorageSpecification updaterSpec = new StorageSpecification()
            {
                UserPreference = Storage_UserPreference.kCommon,
                Project = Storage_Project.kCore,
                ProjectFolder = "ProductUpdates"
            };
        }
    }
}
