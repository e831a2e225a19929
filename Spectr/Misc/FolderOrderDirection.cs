namespace Spectr.Misc
{
    /// <summary>
    /// Step to the neighbouring folder; the value is added to the folder index.
    /// </summary>
    public enum FolderOrderDirection
    {
        Before = -1,
        Next = 1
    }
}
