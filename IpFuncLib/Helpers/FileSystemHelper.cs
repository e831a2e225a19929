using Microsoft.VisualBasic.FileIO;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// File operations beyond System.IO.
    /// </summary>
    public static class FileSystemHelper
    {
        /// <summary>
        /// Deletes the file into the recycle bin; only errors show a dialog.
        /// </summary>
        public static void MoveFileToRecycleBin(string path)
        {
            FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
    }
}
