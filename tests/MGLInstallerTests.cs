/*
 * Runs the game-list installer assembly's entry point inside the test process and checks the two
 * XML lists it leaves in the GameScanner folder. The constructor moves any existing lists aside so
 * each test starts with none on disk. Dispose deletes what the test left, moves the originals
 * back, then removes the folder and its parent only if the run created them and they are empty.
 * Version reads the GameListInfo/Version text, and WriteList plants a list with a chosen version
 * plus an extra Mine element, which shows whether the installer overwrote the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Ixtelin.Tests
{
    /// <summary>
    /// The game-list installer (003) run through its entry point, as the program starts.
    /// </summary>
    public class MGLInstallerTests : IDisposable
    {
        private static readonly string Folder = Path.Combine(MachineState.IxtelinFolder, "GameScanner");
        private static readonly string[] Names = { "MasterGameList.xml", "MasterGameListExt.xml" };
        /// <summary>
        /// Field initializers run before the constructor body, so this records the state before
        /// SetAside and lets Dispose delete only a folder this test created.
        /// </summary>
        private readonly bool folderExisted = Directory.Exists(Folder);

        public MGLInstallerTests()
        {
            foreach (string name in Names)
                MachineState.SetAside(Path.Combine(Folder, name));
        }

        public void Dispose()
        {
            foreach (string name in Names)
            {
                string file = Path.Combine(Folder, name);
                // The installer's file must be gone first, because PutBack moves the set-aside
                // original onto this same path.
                if (File.Exists(file)) File.Delete(file);
                MachineState.PutBack(file);
            }
            if (!folderExisted && Directory.Exists(Folder) && Directory.GetFileSystemEntries(Folder).Length == 0)
                Directory.Delete(Folder);
            MachineState.RemoveIxtelinFolderIfLeftEmpty();
        }

        private static void RunInstaller()
        {
            // The entry point takes a single string[] parameter, so it gets an empty argument
            // array, as when started with no arguments.
            Assembly.Load("Ixtelin.Evnelia.MGLInstaller").EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        private static string Version(string name)
        {
            return XDocument.Load(Path.Combine(Folder, name)).Element("GameSignatureList").Element("GameListInfo").Element("Version").Value;
        }

        private static void WriteList(string name, string version)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, name),
                "<GameSignatureList><GameListInfo><Version>" + version + "</Version></GameListInfo><Mine/></GameSignatureList>");
        }

        [Fact]
        public void NoFileOnDisk_BothListsWritten()
        {
            RunInstaller();
            Assert.Equal("1.0.0.0", Version(Names[0]));
            Assert.Equal("1.0.0.0", Version(Names[1]));
        }

        [Fact]
        public void OlderListReplaced_SameOrNewerKept()
        {
            WriteList(Names[0], "0.9");
            WriteList(Names[1], "1.0.0.0");
            RunInstaller();
            Assert.Null(XDocument.Load(Path.Combine(Folder, Names[0])).Root.Element("Mine"));
            Assert.Equal("1.0.0.0", Version(Names[0]));
            Assert.NotNull(XDocument.Load(Path.Combine(Folder, Names[1])).Root.Element("Mine"));

            WriteList(Names[1], "2.5.0.0");
            RunInstaller();
            Assert.Equal("2.5.0.0", Version(Names[1]));
        }

        [Fact]
        public void UnreadableList_Replaced()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, Names[0]), "not xml");
            RunInstaller();
            Assert.Equal("1.0.0.0", Version(Names[0]));
        }
    }
}
