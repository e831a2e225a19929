namespace Spectr.Misc
{
    /// <summary>
    /// Chart picture of a report: the signal or its spectrum.
    /// </summary>
    public enum GraphType
    {
        Signal,
        Spectr
    }
}
