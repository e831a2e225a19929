namespace IpMaterialDesign.Misc
{
    /// <summary>
    /// Marks a view that MessagesHelper may show as the content of the dialog host; the dialogs of
    /// this library and the application's own dialogs implement it.
    /// </summary>
    public interface IDialog
    {
    }
}
