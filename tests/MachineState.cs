using System;
using System.IO;

namespace Ixtelin.Tests
{
    /// <summary>
    /// Leaves the machine as the tests found it: what was at a path the tests write is set aside and
    /// put back, and CommonApplicationData's Ixtelin folder, which the tests of 001, 003 and 004 fill at
    /// the same time, is removed by the last of them to finish when it was not there before the run.
    /// </summary>
    internal static class MachineState
    {
        public static readonly string IxtelinFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixtelin");
        private static readonly bool ixtelinFolderExisted = Directory.Exists(IxtelinFolder);

        /// <summary>
        /// Moves the file or folder at path out of the tests' way.
        /// </summary>
        public static void SetAside(string path)
        {
            Move(path, path + ".before-tests");
        }

        /// <summary>
        /// Moves back what SetAside moved; what the tests left at path must be removed first.
        /// </summary>
        public static void PutBack(string path)
        {
            Move(path + ".before-tests", path);
        }

        private static void Move(string from, string to)
        {
            if (File.Exists(from)) File.Move(from, to);
            else if (Directory.Exists(from)) Directory.Move(from, to);
        }

        public static void RemoveIxtelinFolderIfLeftEmpty()
        {
            if (!ixtelinFolderExisted && Directory.Exists(IxtelinFolder) && Directory.GetFileSystemEntries(IxtelinFolder).Length == 0)
                try { Directory.Delete(IxtelinFolder); } catch (IOException) { } // another part's tests are filling it
        }
    }
}
