// Stand-in for the Ookii.Dialogs.Wpf package, which is not served here: the open and save
// dialogs hand on to Microsoft.Win32.OpenFileDialog / SaveFileDialog. Only the members Spectr calls.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaOpenFileDialog
    {
        public string Filter { get; set; } = "";
        public string FileName { get; set; } = "";

        public bool? ShowDialog()
        {
            var dialog = new OpenFileDialog { Filter = Filter, FileName = FileName ?? "" };
            var result = dialog.ShowDialog();
            if (result == true)
                FileName = dialog.FileName;
            return result;
        }
    }

    public class VistaSaveFileDialog
    {
        public string Filter { get; set; } = "";
        public string DefaultExt { get; set; } = "";
        public string FileName { get; set; } = "";

        public bool? ShowDialog()
        {
            // AddExtension appends DefaultExt when the typed name has none.
            var dialog = new SaveFileDialog { Filter = Filter, DefaultExt = DefaultExt, AddExtension = true, FileName = FileName ?? "" };
            var result = dialog.ShowDialog();
            if (result == true)
                FileName = dialog.FileName;
            return result;
        }
    }
}
