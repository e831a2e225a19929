// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. An axis is a control that the chart places beside its plot area: it keeps the
// visible range and draws the line, ticks, labels, header and (PrimaryAxis and SecondaryAxis) the
// grid lines across the plot.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// Base of the chart axes.
    /// </summary>
    public abstract class ChartAxis : Control
    {
        /// <summary>Identifies <see cref="Header"/>.</summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(ChartAxis),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Identifies <see cref="LabelFormat"/>.</summary>
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register(
            nameof(LabelFormat), typeof(string), typeof(ChartAxis),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Identifies <see cref="Minimum"/>.</summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double?), typeof(ChartAxis), new PropertyMetadata(null, OnRangeChanged));

        /// <summary>Identifies <see cref="Maximum"/>.</summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double?), typeof(ChartAxis), new PropertyMetadata(null, OnRangeChanged));

        /// <summary>Identifies <see cref="ZoomFactor"/>.</summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(
            nameof(ZoomFactor), typeof(double), typeof(ChartAxis), new PropertyMetadata(1.0, OnRangeChanged));

        /// <summary>Identifies <see cref="ZoomPosition"/>.</summary>
        public static readonly DependencyProperty ZoomPositionProperty = DependencyProperty.Register(
            nameof(ZoomPosition), typeof(double), typeof(ChartAxis), new PropertyMetadata(0.0, OnRangeChanged));

        /// <summary>
        /// Title drawn beside the axis (as text).
        /// </summary>
        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// .NET format string of the tick labels, such as "0.00".
        /// </summary>
        public string LabelFormat
        {
            get => (string)GetValue(LabelFormatProperty);
            set => SetValue(LabelFormatProperty, value);
        }

        /// <summary>
        /// Fixed start of the range; null takes the smallest value of the series.
        /// </summary>
        public double? Minimum
        {
            get => (double?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// Fixed end of the range; null takes the largest value of the series.
        /// </summary>
        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// Visible share of the whole range: 1 shows everything, 0.5 half of it.
        /// </summary>
        public double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }

        /// <summary>
        /// Where the visible part starts, as a share of the whole range (0 to 1 - ZoomFactor).
        /// </summary>
        public double ZoomPosition
        {
            get => (double)GetValue(ZoomPositionProperty);
            set => SetValue(ZoomPositionProperty, value);
        }

        /// <summary>
        /// The range shown now, after zooming.
        /// </summary>
        public DoubleRange VisibleRange { get; protected set; }

        /// <summary>
        /// Tick interval of the visible range (read and written by reflection in IpMathCharts).
        /// </summary>
        internal double VisibleInterval { get; set; } = 1;

        /// <summary>
        /// The chart holding the axis (read by reflection in IpMathCharts).
        /// </summary>
        internal ChartBase Area { get; set; }

        /// <summary>
        /// Whole range before zooming: Minimum/Maximum or the series' extremes.
        /// </summary>
        internal DoubleRange ActualRange { get; set; }

        /// <summary>
        /// True for a Y axis.
        /// </summary>
        internal bool IsVertical { get; set; }

        /// <summary>
        /// True when the axis stands on the far side of the plot (right or top).
        /// </summary>
        internal bool IsOpposed { get; set; }

        /// <summary>
        /// Size of the plot area the axis spans.
        /// </summary>
        internal Size PlotSize { get; set; }

        /// <summary>
        /// Depth of the axis from the plot outwards: ticks, one line of labels (a 40-pixel column
        /// on a Y axis) and the header line when there is a header.
        /// </summary>
        internal double Thickness
        {
            get
            {
                var line = ChartText.Create("0", this, Foreground).Height;
                var header = HeaderText() != null ? line + 2 : 0;
                return 7 + (IsVertical ? 40 : line) + header + 2;
            }
        }

        /// <summary>
        /// Sets VisibleRange from ActualRange, ZoomFactor and ZoomPosition, and the tick interval.
        /// </summary>
        protected virtual void CalculateVisibleRange(Size availableSize)
        {
            var actual = ActualRange;
            if (actual.IsEmpty)
            {
                VisibleRange = default;
                return;
            }
            var factor = ClampedZoomFactor;
            var position = Math.Max(0, Math.Min(1 - factor, ZoomPosition));
            var start = actual.Start + position * actual.Delta;
            VisibleRange = new DoubleRange(start, start + factor * actual.Delta);
            VisibleInterval = CalculateNiceInterval(VisibleRange, availableSize);
        }

        /// <summary>
        /// A 1-2-5 interval giving about one tick per 80 pixels of the axis length.
        /// </summary>
        protected double CalculateNiceInterval(DoubleRange actualRange, Size availableSize)
        {
            var delta = actualRange.Delta;
            if (actualRange.IsEmpty || !(delta > 0) || double.IsInfinity(delta))
            {
                return 1;
            }
            var length = IsVertical ? availableSize.Height : availableSize.Width;
            var count = length > 0 && !double.IsInfinity(length) ? Math.Max(1, length / 80) : 1;
            var raw = delta / count;
            var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            var normalized = raw / magnitude;
            var nice = normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10;
            return nice * magnitude;
        }

        /// <summary>
        /// Lets the chart run the (overridable) range calculation.
        /// </summary>
        internal void UpdateVisibleRange(Size plotSize)
        {
            PlotSize = plotSize;
            CalculateVisibleRange(plotSize);
        }

        /// <summary>
        /// ZoomFactor kept within (0, 1].
        /// </summary>
        internal double ClampedZoomFactor
        {
            get
            {
                var factor = ZoomFactor;
                return double.IsNaN(factor) || factor > 1 ? 1 : Math.Max(0.0001, factor);
            }
        }

        /// <summary>
        /// Pixel of a value along the plot: from the left for X, from the top for Y.
        /// </summary>
        internal double ValueToPixel(double value)
        {
            var range = VisibleRange;
            var length = IsVertical ? PlotSize.Height : PlotSize.Width;
            var delta = range.Delta;
            var share = delta > 0 ? (value - range.Start) / delta : 0.5;
            return IsVertical ? length * (1 - share) : length * share;
        }

        /// <summary>
        /// Value at a pixel of the plot (the inverse of ValueToPixel).
        /// </summary>
        internal double PixelToValue(double pixel)
        {
            var range = VisibleRange;
            if (range.IsEmpty)
            {
                return double.NaN;
            }
            var length = IsVertical ? PlotSize.Height : PlotSize.Width;
            if (!(length > 0))
            {
                return range.Start;
            }
            var share = IsVertical ? 1 - pixel / length : pixel / length;
            return range.Start + share * range.Delta;
        }

        /// <summary>
        /// Tick values: the multiples of VisibleInterval inside VisibleRange.
        /// </summary>
        internal IEnumerable<double> Ticks()
        {
            var range = VisibleRange;
            var interval = VisibleInterval;
            if (range.IsEmpty || !(interval > 0) || !(range.Delta / interval <= 1000))
            {
                yield break;
            }
            var first = Math.Ceiling(range.Start / interval - 1e-9);
            for (var k = 0; ; k++)
            {
                var value = (first + k) * interval;
                if (value > range.End + interval * 1e-9)
                {
                    yield break;
                }
                yield return Math.Abs(value) < interval * 1e-9 ? 0 : value;
            }
        }

        /// <summary>
        /// Draws the axis line, ticks, labels, grid lines across the plot and the header.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (VisibleRange.IsEmpty)
            {
                return;
            }
            var width = ActualWidth;
            var height = ActualHeight;
            var pen = new Pen(Foreground, 1);
            var gridPen = new Pen(new SolidColorBrush(Color.FromArgb(40, 0, 0, 0)), 1);
            var format = string.IsNullOrEmpty(LabelFormat) ? "G10" : LabelFormat;
            if (!IsVertical)
            {
                var lineY = IsOpposed ? height : 0;
                var direction = IsOpposed ? -1 : 1;
                dc.DrawLine(pen, new Point(0, lineY), new Point(width, lineY));
                foreach (var value in Ticks())
                {
                    var x = ValueToPixel(value);
                    dc.DrawLine(pen, new Point(x, lineY), new Point(x, lineY + 5 * direction));
                    if (!IsOpposed)
                    {
                        dc.DrawLine(gridPen, new Point(x, lineY), new Point(x, lineY - PlotSize.Height));
                    }
                    var text = ChartText.Create(value.ToString(format, CultureInfo.CurrentCulture), this, Foreground);
                    var y = IsOpposed ? lineY - 7 - text.Height : lineY + 7;
                    dc.DrawText(text, new Point(x - text.Width / 2, y));
                }
                var header = HeaderText();
                if (header != null)
                {
                    dc.DrawText(header, new Point((width - header.Width) / 2, IsOpposed ? 0 : height - header.Height));
                }
            }
            else
            {
                var lineX = IsOpposed ? 0 : width;
                var direction = IsOpposed ? 1 : -1;
                dc.DrawLine(pen, new Point(lineX, 0), new Point(lineX, height));
                foreach (var value in Ticks())
                {
                    var y = ValueToPixel(value);
                    dc.DrawLine(pen, new Point(lineX, y), new Point(lineX + 5 * direction, y));
                    if (!IsOpposed)
                    {
                        dc.DrawLine(gridPen, new Point(lineX, y), new Point(lineX + PlotSize.Width, y));
                    }
                    var text = ChartText.Create(value.ToString(format, CultureInfo.CurrentCulture), this, Foreground);
                    var x = IsOpposed ? lineX + 7 : lineX - 7 - text.Width;
                    dc.DrawText(text, new Point(x, y - text.Height / 2));
                }
                var header = HeaderText();
                if (header != null)
                {
                    // Rotated to read upwards, centred along the axis.
                    dc.PushTransform(new TranslateTransform(IsOpposed ? width - header.Height : 0, (height + header.Width) / 2));
                    dc.PushTransform(new RotateTransform(-90));
                    dc.DrawText(header, new Point(0, 0));
                    dc.Pop();
                    dc.Pop();
                }
            }
        }

        private FormattedText HeaderText()
        {
            var header = Header;
            if (header == null || header is UIElement)
            {
                return null;
            }
            var text = header.ToString();
            return string.IsNullOrEmpty(text) ? null : ChartText.Create(text, this, Foreground);
        }

        /// <summary>
        /// Showing or hiding the axis changes the chart's layout.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty || e.Property == HeaderProperty)
            {
                Area?.InvalidateChart();
            }
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartAxis)d).Area?.InvalidateChart();
        }
    }

    /// <summary>
    /// Axis of plain numbers.
    /// </summary>
    public class NumericalAxis : ChartAxis
    {
    }

    /// <summary>
    /// Makes the text the stand-in draws.
    /// </summary>
    internal static class ChartText
    {
        /// <summary>
        /// Text in the element's font (a control's own, otherwise the system font) and brush.
        /// </summary>
        internal static FormattedText Create(string text, FrameworkElement owner, Brush brush)
        {
            var control = owner as Control;
            var typeface = control != null
                ? new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch)
                : new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var size = control?.FontSize ?? SystemFonts.MessageFontSize;
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size,
                brush ?? Brushes.Black, VisualTreeHelper.GetDpi(owner).PixelsPerDip);
        }
    }
}
