// Stand-in for the Ookii.Dialogs.Wpf package, which is not served here: the folder dialog hands
// on to the WinForms FolderBrowserDialog. Only the members Spectr calls.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = "";

        /// <summary>Kept for the callers; the WinForms dialog of .NET Framework shows the description inside it.</summary>
        public bool UseDescriptionForTitle { get; set; }

        public string SelectedPath { get; set; } = "";

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath ?? "" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
