// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. The trackball finds, for each series, the point nearest in X to the pointer and
// hands it to AddLabel as a ChartPointInfo; the base AddLabel draws the label's ValueY text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// Placement of a trackball label against its point.
    /// </summary>
    public enum ChartAlignment
    {
        /// <summary>Before the point (left or above).</summary>
        Near,

        /// <summary>After the point (right or below).</summary>
        Far,

        /// <summary>Centred on the point.</summary>
        Center,

        /// <summary>Far horizontally and Near vertically, flipped when the label would not fit.</summary>
        Auto
    }

    /// <summary>
    /// Which trackball labels are shown.
    /// </summary>
    public enum TrackballLabelDisplayMode
    {
        /// <summary>One label at each series' point.</summary>
        FloatAllPoints,

        /// <summary>Only the label of the point nearest the pointer.</summary>
        NearestPoint,

        /// <summary>All labels together in one box at the top of the line.</summary>
        GroupAllPoints
    }

    /// <summary>
    /// A point the trackball reports.
    /// </summary>
    public class ChartPointInfo
    {
        /// <summary>
        /// The item of the series' ItemsSource.
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// X of the point, in the current culture.
        /// </summary>
        public string ValueX { get; set; }

        /// <summary>
        /// Y of the point, in the current culture; the base AddLabel shows this text.
        /// </summary>
        public string ValueY { get; set; }

        /// <summary>
        /// The series of the point.
        /// </summary>
        public ChartSeries Series { get; set; }
    }

    /// <summary>
    /// Follows the pointer over the plot with a vertical line and a label for each series' point.
    /// </summary>
    public class ChartTrackBallBehavior : ChartBehavior
    {
        /// <summary>Identifies <see cref="ShowLine"/>.</summary>
        public static readonly DependencyProperty ShowLineProperty = DependencyProperty.Register(
            nameof(ShowLine), typeof(bool), typeof(ChartTrackBallBehavior),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Identifies <see cref="UseSeriesPalette"/>.</summary>
        public static readonly DependencyProperty UseSeriesPaletteProperty = DependencyProperty.Register(
            nameof(UseSeriesPalette), typeof(bool), typeof(ChartTrackBallBehavior),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Identifies <see cref="LabelDisplayMode"/>.</summary>
        public static readonly DependencyProperty LabelDisplayModeProperty = DependencyProperty.Register(
            nameof(LabelDisplayMode), typeof(TrackballLabelDisplayMode), typeof(ChartTrackBallBehavior),
            new FrameworkPropertyMetadata(TrackballLabelDisplayMode.FloatAllPoints, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Brush LabelBackground = CreateLabelBackground();
        private static readonly Pen LinePen = CreateLinePen();

        private readonly List<TrackLabel> _labels = new List<TrackLabel>();
        private double? _lineX;

        /// <summary>
        /// Draws the vertical line through the points.
        /// </summary>
        public bool ShowLine
        {
            get => (bool)GetValue(ShowLineProperty);
            set => SetValue(ShowLineProperty, value);
        }

        /// <summary>
        /// Labels take their series' Interior as background; otherwise dark grey.
        /// </summary>
        public bool UseSeriesPalette
        {
            get => (bool)GetValue(UseSeriesPaletteProperty);
            set => SetValue(UseSeriesPaletteProperty, value);
        }

        /// <summary>
        /// Which labels are shown.
        /// </summary>
        public TrackballLabelDisplayMode LabelDisplayMode
        {
            get => (TrackballLabelDisplayMode)GetValue(LabelDisplayModeProperty);
            set => SetValue(LabelDisplayModeProperty, value);
        }

        /// <summary>
        /// Adds the label of one point; obj is a ChartPointInfo and x, y its pixel in the plot.
        /// </summary>
        protected virtual void AddLabel(object obj, ChartAlignment verticalAlignment, ChartAlignment horizontalAlignment,
            DataTemplate template, double x, double y)
        {
            if (obj is ChartPointInfo info)
            {
                _labels.Add(new TrackLabel(info, verticalAlignment, horizontalAlignment, new Point(x, y)));
            }
        }

        internal override void OnChartMouseMove(MouseEventArgs e, Point point)
        {
            var chart = Chart;
            Show(chart != null && chart.IsInsidePlot(point) ? point : (Point?)null);
        }

        internal override void OnChartMouseLeave()
        {
            Show(null);
        }

        /// <summary>
        /// Calls AddLabel for the nearest point of each series under point, or clears the labels
        /// for null.
        /// </summary>
        private void Show(Point? point)
        {
            _labels.Clear();
            _lineX = null;
            if (point.HasValue)
            {
                var found = FindPoints(point.Value);
                if (LabelDisplayMode == TrackballLabelDisplayMode.NearestPoint && found.Count > 1)
                {
                    var pointer = point.Value;
                    found = new List<FoundPoint> { found.OrderBy(a => (a.Pixel - pointer).LengthSquared).First() };
                }
                if (found.Count > 0)
                {
                    _lineX = found[0].Pixel.X;
                }
                foreach (var item in found)
                {
                    var info = new ChartPointInfo
                    {
                        Item = item.Series.Items[item.Index],
                        ValueX = item.Series.XValues[item.Index].ToString(CultureInfo.CurrentCulture),
                        ValueY = item.Series.YValues[item.Index].ToString(CultureInfo.CurrentCulture),
                        Series = item.Series
                    };
                    AddLabel(info, ChartAlignment.Auto, ChartAlignment.Auto, null, item.Pixel.X, item.Pixel.Y);
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// For each visible series with ShowTrackballInfo, the point inside the visible X range
        /// nearest in X to the pointer.
        /// </summary>
        private List<FoundPoint> FindPoints(Point point)
        {
            var result = new List<FoundPoint>();
            var chart = Chart;
            foreach (var series in (chart.Series ?? new ChartSeriesCollection()).OfType<XyDataSeries>())
            {
                if (series.Visibility != Visibility.Visible || !series.ShowTrackballInfo)
                {
                    continue;
                }
                series.EnsureData();
                var xAxis = chart.XAxisOf(series);
                var yAxis = chart.YAxisOf(series);
                if (xAxis == null || yAxis == null || xAxis.VisibleRange.IsEmpty || yAxis.VisibleRange.IsEmpty)
                {
                    continue;
                }
                var value = xAxis.PixelToValue(point.X);
                var range = xAxis.VisibleRange;
                var best = -1;
                var bestDistance = double.MaxValue;
                for (var i = 0; i < series.XValues.Count; i++)
                {
                    var x = series.XValues[i];
                    if (!series.IsValidPoint(i) || x < range.Start || x > range.End)
                    {
                        continue;
                    }
                    var distance = Math.Abs(x - value);
                    if (distance < bestDistance)
                    {
                        best = i;
                        bestDistance = distance;
                    }
                }
                if (best >= 0)
                {
                    var pixel = new Point(xAxis.ValueToPixel(series.XValues[best]), yAxis.ValueToPixel(series.YValues[best]));
                    result.Add(new FoundPoint(series, best, pixel));
                }
            }
            return result;
        }

        /// <summary>
        /// Draws the line, a dot at each point and the labels' ValueY texts.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (_labels.Count == 0)
            {
                return;
            }
            if (ShowLine && _lineX.HasValue)
            {
                dc.DrawLine(LinePen, new Point(_lineX.Value, 0), new Point(_lineX.Value, ActualHeight));
            }
            foreach (var label in _labels)
            {
                dc.DrawEllipse(label.Info.Series?.ActualInterior ?? Brushes.Gray, new Pen(Brushes.White, 1), label.Point, 4, 4);
            }
            if (LabelDisplayMode == TrackballLabelDisplayMode.GroupAllPoints)
            {
                var text = string.Join(Environment.NewLine, _labels.Select(a => a.Info.ValueY ?? ""));
                var top = new Point(_lineX ?? _labels[0].Point.X, 0);
                DrawLabel(dc, text, LabelBackground, top, ChartAlignment.Far, ChartAlignment.Auto);
                return;
            }
            foreach (var label in _labels)
            {
                var background = UseSeriesPalette ? label.Info.Series?.ActualInterior ?? LabelBackground : LabelBackground;
                DrawLabel(dc, label.Info.ValueY ?? "", background, label.Point, label.Vertical, label.Horizontal);
            }
        }

        private void DrawLabel(DrawingContext dc, string text, Brush background, Point point,
            ChartAlignment vertical, ChartAlignment horizontal)
        {
            if (text.Length == 0)
            {
                return;
            }
            const double Gap = 8;
            const double Padding = 4;
            var formatted = ChartText.Create(text, this, Brushes.White);
            var width = formatted.Width + 2 * Padding;
            var height = formatted.Height + 2 * Padding;
            if (horizontal == ChartAlignment.Auto)
            {
                horizontal = point.X + Gap + width > ActualWidth ? ChartAlignment.Near : ChartAlignment.Far;
            }
            if (vertical == ChartAlignment.Auto)
            {
                vertical = point.Y - Gap - height < 0 ? ChartAlignment.Far : ChartAlignment.Near;
            }
            var left = horizontal == ChartAlignment.Near ? point.X - Gap - width
                : horizontal == ChartAlignment.Far ? point.X + Gap : point.X - width / 2;
            var top = vertical == ChartAlignment.Near ? point.Y - Gap - height
                : vertical == ChartAlignment.Far ? point.Y + Gap : point.Y - height / 2;
            dc.DrawRoundedRectangle(background, null, new Rect(left, top, width, height), 3, 3);
            dc.DrawText(formatted, new Point(left + Padding, top + Padding));
        }

        private static Brush CreateLabelBackground()
        {
            var brush = new SolidColorBrush(Color.FromArgb(230, 60, 60, 60));
            brush.Freeze();
            return brush;
        }

        private static Pen CreateLinePen()
        {
            var pen = new Pen(Brushes.Gray, 1);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// A label added by AddLabel.
        /// </summary>
        private sealed class TrackLabel
        {
            public TrackLabel(ChartPointInfo info, ChartAlignment vertical, ChartAlignment horizontal, Point point)
            {
                Info = info;
                Vertical = vertical;
                Horizontal = horizontal;
                Point = point;
            }

            public ChartPointInfo Info { get; }
            public ChartAlignment Vertical { get; }
            public ChartAlignment Horizontal { get; }
            public Point Point { get; }
        }

        /// <summary>
        /// The nearest point of one series.
        /// </summary>
        private sealed class FoundPoint
        {
            public FoundPoint(XyDataSeries series, int index, Point pixel)
            {
                Series = series;
                Index = index;
                Pixel = pixel;
            }

            public XyDataSeries Series { get; }
            public int Index { get; }
            public Point Pixel { get; }
        }
    }
}
