namespace Spectr.Misc
{
    /// <summary>
    /// Tags of the signal charts' context menu items that are enabled by the marker state.
    /// </summary>
    public enum ContextMenuItems
    {
        Delete,
        DeleteAll,
        Measure
    }
}
