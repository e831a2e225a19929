namespace Spectr.Views
{
    /// <summary>
    /// Receives the measured length text that MeasureLengthWindow adds to the comment.
    /// </summary>
    public delegate void MeasureLengthCallback(string text);
}
