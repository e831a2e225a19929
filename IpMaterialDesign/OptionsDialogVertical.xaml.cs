/*
 * Message-less variant of the options dialog. Only the header's visibility is set here, from the
 * allowCancel flag that MessagesHelper passes. The caller fills the options list.
 */
using System.Windows;
using System.Windows.Controls;
using IpFuncLib.Misc;
using IpFuncLib.Helpers;
using IpMaterialDesign.Misc;

namespace IpMaterialDesign
{
    internal partial class OptionsDialogVertical : IDialog
    {
        public OptionsDialogVertical(bool showHeader)
        {
            this.InitializeComponent();
            this.Header.Visibility = showHeader.ToVisibility();
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }
    }
}
