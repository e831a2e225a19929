/*
 * Dialog content that shows a message above an options list, which the caller fills.
 * MessagesHelper passes allowCancel as showHeader, so the header appears only when cancelling is
 * allowed.
 */
using System.Windows;
using System.Windows.Controls;
using IpFuncLib.Misc;
using IpFuncLib.Helpers;
using IpMaterialDesign.Misc;
using MaterialDesignThemes.Wpf;

namespace IpMaterialDesign
{
    internal partial class OptionsDialog : IDialog
    {
        public OptionsDialog(string message, bool showHeader)
        {
            this.InitializeComponent();

            this.MessageText.Text = message;
            this.Header.Visibility = showHeader.ToVisibility();
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }
    }
}
