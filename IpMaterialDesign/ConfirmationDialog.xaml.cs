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
        public ConfirmationDialog(DynamicResource message, bool showNoButton) : this(message.Value, showNoButton)
        {
        }

        public ConfirmationDialog(string message, bool showNoButton)
        {
            this.InitializeComponent();
            this.MessageText.Text = message;
            // The "no" button is shown only when asked for; the confirmation helper shows it only
            // when a "no" action exists.
            this.NoButtonPanel.Visibility = showNoButton.ToVisibility();
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }
    }
}
