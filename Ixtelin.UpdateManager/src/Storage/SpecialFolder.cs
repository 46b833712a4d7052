using System;
using System.Text.RegularExpressions;

namespace Ixtelin.Storage
{
    public static class SpecialFolder
    {
        /// <summary>
        /// Expands %Name% where Name is an Environment.SpecialFolder (e.g. %CommonApplicationData%),
        /// then environment variables.
        /// </summary>
        public static string ExpandVariables(string path)
        {
            string expanded = Regex.Replace(path, "%(\\w+)%", m =>
            {
                Environment.SpecialFolder folder;
                return Enum.TryParse(m.Groups[1].Value, out folder) ? Environment.GetFolderPath(folder) : m.Value;
            });
            return Environment.ExpandEnvironmentVariables(expanded);
        }
    }
}
