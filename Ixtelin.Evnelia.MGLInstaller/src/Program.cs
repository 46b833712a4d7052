/*
 * Installs the two master game lists embedded as resources into
 * CommonApplicationData\Ixtelin\GameScanner. For each list, UpdateGameDatabase writes the embedded
 * XML when no file exists and replaces the file when the embedded
 * GameSignatureList/GameListInfo/Version is higher; otherwise it leaves the file alone. A failure
 * while reading or comparing leads to a forced overwrite. If that also fails, the message goes to
 * standard error and the exit code becomes 1.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Ixtelin.Evnelia.MGLInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            string fullGameStatsPath = string.Format(@"{0}\{1}",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Ixtelin\GameScanner");

            string mglPath = string.Format(@"{0}\MasterGameList.xml", fullGameStatsPath);
            string mglEpath = string.Format(@"{0}\MasterGameListExt.xml", fullGameStatsPath);

            // A failure to create the folder is ignored here; the writes below then fail and set
            // exit code 1.
            try
            {
                if (!Directory.Exists(fullGameStatsPath))
                    Directory.CreateDirectory(fullGameStatsPath);
            }
            catch { }

            UpdateGameDatabase(mglPath, Properties.Resources.MasterGameList);
            UpdateGameDatabase(mglEpath, Properties.Resources.MasterGameListExt);

        }

        private static void UpdateGameDatabase(string oldDatabasePath, string newDatabase)
        {
            try
            {
                if (File.Exists(oldDatabasePath))
                {
                    // A missing element or an unparsable version throws here and lands in the
                    // catch, which overwrites the file.
                    XDocument oldDatabase = XDocument.Load(oldDatabasePath);
                    XElement oldVersionElement = oldDatabase.Element("GameSignatureList").Element("GameListInfo").Element("Version");
                    Version oldVersion = Version.Parse(oldVersionElement.Value);

                    XDocument newDb = XDocument.Parse(newDatabase);
                    XElement newVersionElement = newDb.Element("GameSignatureList").Element("GameListInfo").Element("Version");
                    Version newVersion = Version.Parse(newVersionElement.Value);

                    // Installed 1.2.0 and embedded 1.10.0 compare as 1.10 above 1.2, so the file
                    // is replaced.
                    if (newVersion.CompareTo(oldVersion) > 0)
                    {
                        // Deleted first because OpenWrite does not truncate, so a shorter list
                        // would leave old bytes at the end.
                        File.Delete(oldDatabasePath);
                        using (FileStream fs = File.OpenWrite(oldDatabasePath))
                            newDb.Save(fs);
                    }
                }
                else
                {
                    XDocument newDb = XDocument.Parse(newDatabase);
                    using (FileStream fs = File.OpenWrite(oldDatabasePath))
                        newDb.Save(fs);
                }
            }
            catch
            {
                try
                {
                    if (File.Exists(oldDatabasePath))
                        File.Delete(oldDatabasePath);

                    XDocument newDb = XDocument.Parse(newDatabase);
                    using (FileStream fs = File.OpenWrite(oldDatabasePath))
                        newDb.Save(fs);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    Environment.ExitCode = 1;
                }
            }
        }
    }
}
