/*
 * Dialog content that shows one block of message text. MessagesHelper.ShowMessage creates it from
 * the combined message lines and hands it to the dialog host.
 */
using System.Windows.Controls;
using IpFuncLib.Helpers;
using IpMaterialDesign.Misc;

namespace IpMaterialDesign
{
    /// <summary>
    /// Логика взаимодействия для MessageDialog.xaml
    /// </summary>
    internal partial class MessageDialog : IDialog
    {
        public MessageDialog(string message)
        {
            this.InitializeComponent();
            this.MessageText.Text = message;
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }
    }
}
