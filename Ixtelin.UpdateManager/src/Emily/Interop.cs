using System.Diagnostics;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// The Synapse client's processes.
    /// </summary>
    public static class Interop
    {
        private const string SynapseProcessName = "RzSynapse";

        public static bool SynapseIsRunning()
        {
            return Process.GetProcessesByName(SynapseProcessName).Length > 0;
        }

        /// <summary>
        /// Asks each Synapse window to close and ends the processes that have none.
        /// </summary>
        public static void CloseSynapse()
        {
            foreach (Process process in Process.GetProcessesByName(SynapseProcessName))
            {
                if (!process.CloseMainWindow())
                    process.Kill();
            }
        }
    }
}
