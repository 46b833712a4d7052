using System;
using System.IO;
using System.Linq;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// Reads the flags a Synapse installer leaves in its Synapse.ini.
    /// </summary>
    public static class GetPrivateProfile
    {
        /// <summary>
        /// True when CommonApplicationData\Ixtelin\Synapse\Synapse.ini holds Reboot=1 (or true).
        /// </summary>
        public static bool SynapseGetReboot()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixtelin", "Synapse", "Synapse.ini");
            if (!File.Exists(file))
                return false;
            return File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2))
                .Any(kv => kv.Length == 2 && kv[0].Trim().Equals("Reboot", StringComparison.OrdinalIgnoreCase)
                    && (kv[1].Trim() == "1" || kv[1].Trim().Equals("true", StringComparison.OrdinalIgnoreCase)));
        }
    }
}
