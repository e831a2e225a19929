// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. DoubleRange is the start and end of an axis range.
namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// A range of doubles from Start to End; the default value is empty.
    /// </summary>
    public struct DoubleRange
    {
        private readonly bool _hasValue;

        /// <summary>
        /// Creates the range from start to end.
        /// </summary>
        public DoubleRange(double start, double end)
        {
            Start = start;
            End = end;
            _hasValue = true;
        }

        /// <summary>
        /// Lower end of the range.
        /// </summary>
        public double Start { get; }

        /// <summary>
        /// Upper end of the range.
        /// </summary>
        public double End { get; }

        /// <summary>
        /// True for the default value and for a range with a NaN end.
        /// </summary>
        public bool IsEmpty => !_hasValue || double.IsNaN(Start) || double.IsNaN(End);

        /// <summary>
        /// End minus Start.
        /// </summary>
        internal double Delta => End - Start;
    }
}
