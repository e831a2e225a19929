/*
 * Reads the local machine registry under the NDP key and reports .NET Framework versions through a
 * caller-supplied action, one string per call. GetVersionFromRegistry walks the per-version
 * subkeys. Get45or451FromRegistry reads the v4\Full Release number and turns it into a version
 * name through VersionFromRelease. The two public methods share only the key path and can be
 * called in any order.
 */
using System;
using Microsoft.Win32;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Lists the installed .NET Framework versions from the registry (for the debug report).
    /// </summary>
    public static class FrameworkHelper
    {
        private const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";

        /// <summary>
        /// Hands one line per installed version up to 4.0 ("v4.0 Full 4.8.09032") to the action.
        /// </summary>
        public static void GetVersionFromRegistry(Action<string> write)
        {
            using (var ndp = Registry.LocalMachine.OpenSubKey(NdpKey))
            {
                // OpenSubKey gives null for a missing key, so a machine without it yields no lines
                // at all.
                if (ndp == null)
                    return;

                foreach (var versionName in ndp.GetSubKeyNames())
                {
                    // Only subkeys whose names start with "v" are read; any others under NDP are
                    // skipped.
                    if (!versionName.StartsWith("v"))
                        continue;

                    using (var versionKey = ndp.OpenSubKey(versionName))
                    {
                        var version = versionKey?.GetValue("Version") as string;
                        if (version != null)
                        {
                            write(versionName + " " + version);
                            // A version key with its own Version value is reported once, and its
                            // subkeys are not searched.
                            continue;
                        }

                        // v4 keeps its versions in the Client and Full subkeys.
                        foreach (var subName in versionKey?.GetSubKeyNames() ?? new string[0])
                        {
                            // versionKey is not null here, because a null key gives an empty name
                            // list and this loop never runs.
                            using (var subKey = versionKey.OpenSubKey(subName))
                            {
                                if (subKey?.GetValue("Version") is string subVersion)
                                    write(versionName + " " + subName + " " + subVersion);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands the installed 4.5-or-later version, found from the v4\Full Release number, to the
        /// action.
        /// </summary>
        public static void Get45or451FromRegistry(Action<string> write)
        {
            using (var full = Registry.LocalMachine.OpenSubKey(NdpKey + @"v4\Full\"))
            {
                // A Release value that is absent or not stored as an int falls through to the
                // not-detected line.
                if (full?.GetValue("Release") is int release)
                    write(".NET Framework Version: " + VersionFromRelease(release));
                else
                    write(".NET Framework Version 4.5 or later is not detected.");
            }
        }

        private static string VersionFromRelease(int release)
        {
            // The thresholds are tested from highest down, so the first match is the newest
            // version whose minimum is reached. For example, 461310 fails 528040 and 461808 but
            // passes 461308, giving "4.7.1".
            if (release >= 528040) return "4.8 or later";
            if (release >= 461808) return "4.7.2";
            if (release >= 461308) return "4.7.1";
            if (release >= 460798) return "4.7";
            if (release >= 394802) return "4.6.2";
            if (release >= 394254) return "4.6.1";
            if (release >= 393295) return "4.6";
            if (release >= 379893) return "4.5.2";
            if (release >= 378675) return "4.5.1";
            if (release >= 378389) return "4.5";
            return "older than 4.5";
        }
    }
}
