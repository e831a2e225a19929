/*
 * Dialog control whose comment text box starts out holding the comment passed to its constructor.
 */
using System.Windows.Controls;
using IpMaterialDesign.Misc;

namespace Spectr.Views
{
  /// <summary>
  /// Interaction logic for CommentDialog.xaml
  /// </summary>
  public partial class CommentDialog : UserControl, IDialog
  {
    public CommentDialog(string strComment)
    {
      InitializeComponent();

      // On null, the text box keeps whatever its markup sets.
      if (strComment != null)
      {
        TbComment.Text = strComment;
      }
    }
  }
}
