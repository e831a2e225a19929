namespace Spectr.Misc
{
    /// <summary>
    /// Tags of the main window's tabs. The Soil, Tracing and Seismic tabs hide the chart grid,
    /// and Tracing and Seismic are drawn from the folder instead of the open file.
    /// </summary>
    public enum TabTag
    {
        /// <summary>
        /// File, folder and device tab; the default selection.
        /// </summary>
        File,
        Processing,
        Soil,
        Tracing,
        Seismic
    }
}
