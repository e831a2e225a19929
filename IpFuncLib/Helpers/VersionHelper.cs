using System;
using System.IO;
using System.Reflection;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// The program's version for the About dialog.
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// The entry assembly's version; <paramref name="date"/> is its build date, taken as the
        /// assembly file's last write time.
        /// </summary>
        public static Version GetVersion(out DateTime date)
        {
            var assembly = Assembly.GetEntryAssembly();
            date = File.GetLastWriteTime(assembly.Location);
            return assembly.GetName().Version;
        }
    }
}
