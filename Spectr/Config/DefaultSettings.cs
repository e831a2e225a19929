using System;
using System.IO;

namespace Spectr.Config
{
    public static class DefaultSettings
    {
        /// <summary>
        /// The log file, under the user's local application data so it is writable wherever the
        /// program is installed; the debug report attaches it.
        /// </summary>
        public static readonly string LogPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Spectr", "spectr.log");
    }
}
