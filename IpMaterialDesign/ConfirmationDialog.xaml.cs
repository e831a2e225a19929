using System.Windows.Controls;
using IpMaterialDesign.Misc;
using IpFuncLib.Misc;
using IpFuncLib.Helpers;

namespace IpMaterialDesign
{
    public partial class ConfirmationDialog : IDialog
    {
        /// <summary>
        /// The resource is resolved to its string once, at construction.
        /// </summary>
        public ConfirmationDialog(DynamicResource message, bool showHeader) : this(message.Value, showHeader)
        {
        }

        public ConfirmationDialog(string message, bool showHeader)
        {
            this.InitializeComponent();
            this.MessageText.Text = message;
            // The header is shown only when asked for; the confirmation helper shows it only when
            // a "no" action exists.
            this.Header.Visibility = showHeader.ToVisibility();
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }
    }
}
