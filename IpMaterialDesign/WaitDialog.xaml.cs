/*
 * Shows a wait dialog control that can carry an optional title.
 */
using System.Windows;
using System.Windows.Controls;
using IpMaterialDesign.Misc;

namespace IpMaterialDesign
{
    /// <summary>
    /// WaitDialog.xaml
    /// </summary>
    internal partial class WaitDialog : UserControl, IDialog
    {
        public WaitDialog()
        {
            InitializeComponent();
        }

        public WaitDialog(string title)
        {
            InitializeComponent();
            // Only this constructor sets the title text and its visibility. The parameterless one
            // leaves both as the markup defines them.
            Title.Text       = title;
            Title.Visibility = Visibility.Visible;
        }
    }
}
