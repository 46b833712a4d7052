/*
 * Runs every uninstaller kept in the subfolders of an uninstall folder. Uninstall picks that
 * folder: the caller's path, else an uninstaller folder beside the running executable, else a
 * fixed ProgramData path. LaunchUninstallersInFolder visits each subfolder, takes the executable
 * and arguments from ParseUninstallerConfigFile and falls back to the first .exe found. It
 * launches the program through Utilities.LaunchApp and checks the exit code for a reboot request.
 * Exceptions are caught and logged at Debug level at each layer, so one failed subfolder does not
 * stop the rest.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using System.Linq;
using Ixtelin.Emily.Common;
using Ixtelin.UpdateManager;
using Ixtelin.UpdateManagerUI;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace Ixtelin.UpdateManager
{
    [ExcludeFromCodeCoverage]
    public class UninstallManager
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name of the optional XML file looked for in each uninstaller subfolder.
        /// </summary>
        private static readonly string uninstallerConfigFile = @"RzUninstaller.xml";

        /// <summary>
        /// An empty uninstallPath means the folder is found automatically; a null value skips that
        /// search, and Directory.Exists(null) returns false, so the method logs and returns.
        /// </summary>
        public void Uninstall(string uninstallPath = "")
        {
            try
            {
                _logger.Debug("{0} : is starting", MethodBase.GetCurrentMethod().Name);
                // Full path of the running process's main module; its directory is the first place
                // searched for uninstallers.
                var s1SynapsePathname = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

                if ("" == uninstallPath)
                {
                    // Prefer that the uninstallers are alongside this one.
                    uninstallPath = Path.Combine(Path.GetDirectoryName(s1SynapsePathname), UpdateManagerTools.folderUninstaller);

                    // Don't have them alongside? Try ProgramData.
                    if (!Directory.Exists(uninstallPath))
                    {
                        // Fixed fallback used only when no uninstaller folder sits beside the
                        // running executable.
                        uninstallPath = Path.Combine(new string[] { @"C:\ProgramData", "Ixtelin", "Synapse", "ProductUpdates", "Uninstallers" });
                    }
                }

                // If it doesn't exist in either location we're done.
                if (!(Directory.Exists(uninstallPath)))
                {
                    _logger.Debug("{0}: uninstallPath = [{1}] does not exist. Exiting.", MethodBase.GetCurrentMethod().Name, uninstallPath);
                    return;
                }

                _logger.Debug("{0}: uninstallPath = [{1}]", MethodBase.GetCurrentMethod().Name, uninstallPath);

                // Our uninstallerFolder folder exists; launch the uninstallers in it.
                bool isRebootRequired = LaunchUninstallersInFolder(uninstallPath);
                // The reboot flag is only logged here and is not returned to the caller.
                if (isRebootRequired)
                {
                    _logger.Debug("{0}: Uninstallation completed, reboot is required", MethodBase.GetCurrentMethod().Name);
                }
                _logger.Debug("{0}: Uninstallation completed", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers get no signal that uninstalling
                // failed.
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

        }


        /// <summary>
        /// Both out values start as empty strings and stay empty when the file is missing,
        /// unreadable or lacks the elements; the caller treats an empty executable as "not found".
        /// </summary>
        private void ParseUninstallerConfigFile(string pathname, out string executable, out string arguments)
        {
            executable = "";
            arguments = "";

            // RzUninstaller.xml is where we can expect our installer (via Squirrel) to tell at least how to launch itself.
            try
            {
                string uninstallerFullpath = Path.Combine(pathname, uninstallerConfigFile);
                if (File.Exists(uninstallerFullpath))
                {
                    _logger.Debug("{0}: Found {1}", MethodBase.GetCurrentMethod().Name, uninstallerFullpath);
                    try
                    {
                        var configDoc = XDocument.Load(uninstallerFullpath);
                        if (configDoc != null)
                        {
                            // Only the first Uninstaller element anywhere in the document is read,
                            // and only its direct child elements.
                            var uninstallerEl = configDoc.Descendants("Uninstaller").FirstOrDefault();
                            if (uninstallerEl != null)
                            {
                                string localName;
                                foreach (var el in uninstallerEl.Elements())
                                {
                                    try
                                    {
                                        // Empty elements are skipped, so an empty Executable does
                                        // not clear a value set earlier; if an element appears
                                        // twice, the later non-empty one wins.
                                        if (string.IsNullOrEmpty(el.Value))
                                        {
                                            continue;
                                        }

                                        localName = el.Name.LocalName;
                                        // Names are compared in lower case with the invariant
                                        // culture, so Executable, EXECUTABLE and executable all
                                        // match.
                                        switch (localName.ToLower(CultureInfo.InvariantCulture))
                                        {
                                            case "executable":
                                                // We need to prepend the job folder (pathname is ~\jobn\uninstallerN)
                                                _logger.Debug("{0}: Found element: [{1}] = [{2}]", MethodBase.GetCurrentMethod().Name, localName, el.Value.ToString());
                                                // The value is taken as relative to the subfolder;
                                                // for example, pathname C:\U\job1 and value
                                                // setup.exe give C:\U\job1\setup.exe. A rooted value
                                                // is returned unchanged by Path.Combine.
                                                executable = Path.Combine(pathname, el.Value);
                                                break;

                                            case "arguments":
                                                _logger.Debug("{0}: Found element: [{1}] = [{2}]", MethodBase.GetCurrentMethod().Name, localName, el.Value.ToString());
                                                arguments = el.Value;
                                                break;

                                            default:
                                                _logger.Debug("{0}: Found unrecognized element: [{1}] = [{2}]", MethodBase.GetCurrentMethod().Name, localName, el.Value.ToString());
                                                break;
                                        }
                                    }
                                    catch (Exception parseEx)
                                    {
                                        // A failure on one element is logged and the loop moves on
                                        // to the next element.
                                        _logger.Debug("{0}: Parse exception: {1}", MethodBase.GetCurrentMethod().Name, parseEx.ToString());
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception rzEx)
                    {
                        // A load or parse failure keeps whatever values were set before it, which
                        // is normally the empty defaults.
                        _logger.Debug("{0}: Failed to parse {1}: {2}", MethodBase.GetCurrentMethod().Name, uninstallerFullpath, rzEx.ToString());
                    }
                }

                // No uninstaller config XML file, or couldn't find the right section.
                // Expected when we're launching an application that's not Squirrel.

                // We'll just go directly at the default exe.
                _logger.Debug("{0}: On exit: executable = {1}; arguments = {2}", MethodBase.GetCurrentMethod().Name, executable, arguments);
            }
            catch (Exception ex)
            {
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
        }


        /// <summary>
        /// Returns true if any launched uninstaller exited with 45063; otherwise it returns false,
        /// and also when the folder cannot be listed.
        /// </summary>
        private bool LaunchUninstallersInFolder(string pathname)
        {
            bool uninstallRebootRequired = false;

            try
            {
                // Each subfolder has an executable and its support files; they pair up at
                // runtime to form a self-contained uninstaller.
                //
                // The launchable app in each subfolder can be determined one of these ways:
                // . There's a RzUninstaller.xml file in the folder with "<Executable>"
                //   elemement indicating the program. This (Choice A) is the preferred way
                //   here since it allows each folder to have different installation
                //   artifcats, not just a monotonous Squirrel-generated executable.
                // . If the executable prescribed by Choice A doesn't exist, the first
                //   "*.exe" file found in the subfolder is used.
                //

                _logger.Debug("{0}: Traversing [{1}]", MethodBase.GetCurrentMethod().Name, pathname);
                // Only direct subfolders are visited; files placed directly in pathname are never
                // launched.
                string[] uninstallerFolders = Directory.GetDirectories(pathname);
                _logger.Debug("{0}: Found {1} uninstallerFolder folders", MethodBase.GetCurrentMethod().Name, uninstallerFolders.Length);
                foreach (var folder in uninstallerFolders)
                {
                    _logger.Debug("========== {0}: Working on [{1}]", MethodBase.GetCurrentMethod().Name, Path.GetFileName(folder));
                    try
                    {
                        // When pathname is absolute, each folder returned by GetDirectories is
                        // already a full path, so Path.Combine returns it unchanged.
                        string pathname_child = Path.Combine(pathname, folder);

                        string[] childfiles = Directory.GetFiles(pathname_child);
                        _logger.Debug("{0}: Found {1} file(s) in [{2}]", MethodBase.GetCurrentMethod().Name, childfiles.Length, pathname_child);

                        // Read RzUninstaller.xml file if present.
                        string executable = "";
                        string arguments = "";
                        // Arguments read from the XML are kept even when the executable later
                        // comes from the .exe search below.
                        ParseUninstallerConfigFile(pathname_child, out executable, out arguments);

                        // Did we locate anything via RzUninstaller.xml?
                        if ((string.IsNullOrEmpty(executable)) || !(File.Exists(executable)))
                        {
                            // Nothing to launch from there. Fallback to searching for useful files.
                            executable = "";
                            // The first file in GetFiles order with an .exe extension, compared
                            // without regard to case, is chosen.
                            foreach (var fullChildPathname in childfiles)
                            {
                                _logger.Debug("{0}: Checking \"launchability\" of [{1}]", MethodBase.GetCurrentMethod().Name, Path.GetFileName(fullChildPathname));
                                if (string.Equals(Path.GetExtension(fullChildPathname), ".exe", StringComparison.OrdinalIgnoreCase))
                                {
                                    _logger.Debug("{0}: [{1}] is launchable; double-check that it exists", MethodBase.GetCurrentMethod().Name, Path.GetFileName(fullChildPathname));
                                    // This checks again that the file exists, since it may have
                                    // been removed after the folder was listed.
                                    if (File.Exists(fullChildPathname))
                                    {
                                        _logger.Debug("{0}: [{1}] exists, so we'll use it", MethodBase.GetCurrentMethod().Name, Path.GetFileName(fullChildPathname));
                                        executable = fullChildPathname;
                                        break;
                                    }
                                }
                            }
                        }

                        // One last sanity check.
                        if (!string.IsNullOrEmpty(executable))
                        {
                            try
                            {
                                _logger.Debug("{0}: Launch [{1}]", MethodBase.GetCurrentMethod().Name, executable);
                                string dirname = Path.GetDirectoryName(executable);
                                var proc = Utilities.LaunchApp(executable, arguments, dirname, true, true);
                                // The exit code is read from the returned process right after
                                // LaunchApp returns.
                                _logger.Debug("{0}: Returned from [{1}] with exit code: {2}; ", MethodBase.GetCurrentMethod().Name, executable, proc.ExitCode);
                                // Only this exit code sets the flag. Once set, the flag stays true
                                // for the remaining subfolders, and other codes are only logged.
                                if (45063 == proc.ExitCode)
                                {
                                    uninstallRebootRequired = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A launch failure is logged, and the loop goes on to the next
                                // subfolder.
                                _logger.Debug("{0}: Failed to launch [{1}]; [{2}]", MethodBase.GetCurrentMethod().Name, executable, ex.ToString());
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors inside one subfolder, such as failing to list its files, are
                        // contained here so the other subfolders are still processed.
                        _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                // Reached when the top folder cannot be listed; the flag keeps whatever it had
                // been set to.
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            return uninstallRebootRequired;
        }
    }
}
