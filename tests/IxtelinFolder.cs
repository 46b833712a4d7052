using System;
using System.IO;

namespace Ixtelin.Tests
{
    /// <summary>
    /// CommonApplicationData's Ixtelin folder, which the tests of 001, 003 and 004 fill at the same time:
    /// removed by the last of them to finish when it was not there before the run.
    /// </summary>
    internal static class IxtelinFolder
    {
        public static readonly string Location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixtelin");
        private static readonly bool existed = Directory.Exists(Location);

        public static void RemoveIfLeftEmpty()
        {
            if (!existed && Directory.Exists(Location) && Directory.GetFileSystemEntries(Location).Length == 0)
                try { Directory.Delete(Location); } catch (IOException) { } // another part's tests are filling it
        }
    }
}
