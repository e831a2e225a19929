// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. ChartBase is a control whose visual children are its axes, series, behaviors and
// header: it lays them out around a plot area, sets the axes' ranges on every arrange and hands
// its mouse input to the behaviors.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// Base of the charts: layout, ranges, drawing and mouse input.
    /// </summary>
    public abstract class ChartBase : Control
    {
        /// <summary>Identifies <see cref="Header"/>.</summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(ChartBase), new PropertyMetadata(null, OnStructureChanged));

        /// <summary>Identifies <see cref="Series"/>.</summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(ChartSeriesCollection), typeof(ChartBase), new PropertyMetadata(null, OnSeriesChanged));

        /// <summary>Identifies <see cref="Behaviors"/>.</summary>
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.Register(
            nameof(Behaviors), typeof(ChartBehaviorsCollection), typeof(ChartBase), new PropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>Space left on a side without an axis.</summary>
        private const double Gap = 10;

        private readonly VisualCollection _children;
        private readonly List<ChartAxis> _axes = new List<ChartAxis>();
        private ContentPresenter _headerPresenter;
        private UIElement _headerElement;

        /// <summary>
        /// Creates the chart with empty Series and Behaviors collections.
        /// </summary>
        protected ChartBase()
        {
            _children = new VisualCollection(this);
            Series = new ChartSeriesCollection();
            Behaviors = new ChartBehaviorsCollection();
        }

        /// <summary>
        /// Title above the plot: an element as it is, anything else in a ContentPresenter.
        /// </summary>
        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// The series drawn on the chart.
        /// </summary>
        public ChartSeriesCollection Series
        {
            get => (ChartSeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>
        /// The behaviors (trackball, zoom) of the chart.
        /// </summary>
        public ChartBehaviorsCollection Behaviors
        {
            get => (ChartBehaviorsCollection)GetValue(BehaviorsProperty);
            set => SetValue(BehaviorsProperty, value);
        }

        /// <summary>
        /// The plot area as callers measure it: from the chart's top-left below the header, less
        /// the chart's Margin, so a pointer position minus Left (and Top), Margin and the header's
        /// height is relative to the plot, as PointToValue takes it.
        /// </summary>
        public Rect SeriesClipRect { get; private set; }

        /// <summary>
        /// Raised when a selected rectangle is about to zoom; setting Cancel keeps the zoom.
        /// </summary>
        public event EventHandler<SelectionZoomingDeltaEventArgs> SelectionZoomingDelta;

        /// <summary>
        /// The plot area in the chart's own coordinates.
        /// </summary>
        internal Rect PlotRect { get; private set; }

        /// <summary>
        /// The axes of the chart, as laid out.
        /// </summary>
        internal IReadOnlyList<ChartAxis> Axes => _axes;

        /// <inheritdoc />
        protected override int VisualChildrenCount => _children?.Count ?? 0;

        /// <summary>
        /// The axis value at a point of the plot area (pixels from its top-left).
        /// </summary>
        public double PointToValue(ChartAxis axis, Point point)
        {
            return axis == null ? double.NaN : axis.PixelToValue(axis.IsVertical ? point.Y : point.X);
        }

        /// <summary>
        /// Writes an image of the chart with the encoder; nothing happens for a null argument or
        /// a chart not laid out yet.
        /// </summary>
        public void Save(Stream stream, BitmapEncoder encoder)
        {
            if (stream == null || encoder == null)
            {
                return;
            }
            var width = (int)Math.Ceiling(ActualWidth);
            var height = (int)Math.Ceiling(ActualHeight);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(Snapshot(new Size(ActualWidth, ActualHeight)));
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }

        /// <summary>
        /// Prints the chart, scaled to the page, after the print dialog.
        /// </summary>
        public void Print()
        {
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var scale = Math.Min(dialog.PrintableAreaWidth / ActualWidth, dialog.PrintableAreaHeight / ActualHeight);
            dialog.PrintVisual(Snapshot(new Size(ActualWidth * scale, ActualHeight * scale)), "Chart");
        }

        /// <summary>
        /// Reads every series again and lays the chart out; forceUpdate does it now rather than
        /// at the next layout pass (called by reflection in IpMathCharts).
        /// </summary>
        internal void UpdateArea(bool forceUpdate)
        {
            foreach (var series in Series ?? Enumerable.Empty<ChartSeries>())
            {
                series.InvalidateData();
            }
            InvalidateChart();
            if (forceUpdate)
            {
                UpdateLayout();
            }
        }

        /// <summary>
        /// Sets the ranges and redraws at the next layout pass.
        /// </summary>
        internal void InvalidateChart()
        {
            InvalidateArrange();
        }

        /// <summary>
        /// The X axis a series is drawn against.
        /// </summary>
        internal abstract ChartAxis XAxisOf(ChartSeries series);

        /// <summary>
        /// The Y axis a series is drawn against.
        /// </summary>
        internal abstract ChartAxis YAxisOf(ChartSeries series);

        /// <summary>
        /// The chart's axes with IsVertical and IsOpposed set.
        /// </summary>
        internal abstract List<ChartAxis> CollectAxes();

        /// <summary>
        /// An axis was replaced, so the children are gathered again.
        /// </summary>
        internal void OnAxesChanged()
        {
            RebuildChildren();
        }

        /// <summary>
        /// True when a plot-relative point lies inside the plot area.
        /// </summary>
        internal bool IsInsidePlot(Point point)
        {
            return point.X >= 0 && point.Y >= 0 && point.X <= PlotRect.Width && point.Y <= PlotRect.Height;
        }

        /// <summary>
        /// Raises SelectionZoomingDelta; false when a handler cancelled.
        /// </summary>
        internal bool RaiseSelectionZoomingDelta(Rect zoomRect)
        {
            var args = new SelectionZoomingDeltaEventArgs { ZoomRect = zoomRect };
            SelectionZoomingDelta?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index)
        {
            return _children[index];
        }

        /// <summary>
        /// Measures the children; the chart takes all the space it is given.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement child in _children)
            {
                child.Measure(constraint);
            }
            return new Size(double.IsInfinity(constraint.Width) ? 300 : constraint.Width,
                double.IsInfinity(constraint.Height) ? 200 : constraint.Height);
        }

        /// <summary>
        /// Places the header, the axes around the plot area and the series and behaviors over it,
        /// after reading changed series and setting the axes' ranges.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var headerHeight = _headerElement?.DesiredSize.Height ?? 0;
            // Axes on the same side stand side by side, outwards from the plot.
            var visible = _axes.Where(a => a.Visibility == Visibility.Visible).ToList();
            double Side(bool vertical, bool opposed) =>
                Math.Max(Gap, visible.Where(a => a.IsVertical == vertical && a.IsOpposed == opposed).Sum(a => a.Thickness));
            var left = Side(true, false);
            var right = Side(true, true);
            var top = headerHeight + Side(false, true);
            var bottom = Side(false, false);
            var plot = new Rect(left, top, Math.Max(0, finalSize.Width - left - right), Math.Max(0, finalSize.Height - top - bottom));
            PlotRect = plot;
            SeriesClipRect = new Rect(plot.X - Margin.Left, plot.Y - headerHeight - Margin.Top, plot.Width, plot.Height);

            UpdateRanges(plot.Size);

            _headerElement?.Arrange(new Rect(0, 0, finalSize.Width, headerHeight));
            double leftOffset = 0, rightOffset = 0, topOffset = 0, bottomOffset = 0;
            foreach (var axis in _axes)
            {
                var rect = new Rect();
                if (axis.Visibility == Visibility.Visible)
                {
                    var thickness = axis.Thickness;
                    if (axis.IsVertical && !axis.IsOpposed)
                    {
                        leftOffset += thickness;
                        rect = new Rect(plot.Left - leftOffset, plot.Top, thickness, plot.Height);
                    }
                    else if (axis.IsVertical)
                    {
                        rect = new Rect(plot.Right + rightOffset, plot.Top, thickness, plot.Height);
                        rightOffset += thickness;
                    }
                    else if (!axis.IsOpposed)
                    {
                        rect = new Rect(plot.Left, plot.Bottom + bottomOffset, plot.Width, thickness);
                        bottomOffset += thickness;
                    }
                    else
                    {
                        topOffset += thickness;
                        rect = new Rect(plot.Left, plot.Top - topOffset, plot.Width, thickness);
                    }
                }
                axis.InvalidateVisual();
                axis.Arrange(rect);
            }
            foreach (var element in _children.OfType<UIElement>().Where(a => a is ChartSeries || a is ChartBehavior))
            {
                element.InvalidateVisual();
                element.Arrange(plot);
            }
            return finalSize;
        }

        /// <summary>
        /// Fills the chart with its Background (transparent when unset), so the whole chart is
        /// hit-tested and receives the mouse.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }

        /// <summary>
        /// Redraws on a new Background.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == BackgroundProperty)
            {
                InvalidateVisual();
            }
        }

        /// <inheritdoc />
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var point = PlotPoint(e);
            foreach (var behavior in CurrentBehaviors())
            {
                behavior.OnChartMouseMove(e, point);
            }
        }

        /// <inheritdoc />
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            foreach (var behavior in CurrentBehaviors())
            {
                behavior.OnChartMouseLeave();
            }
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var point = PlotPoint(e);
            foreach (var behavior in CurrentBehaviors())
            {
                behavior.OnChartMouseLeftButtonDown(e, point);
            }
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var point = PlotPoint(e);
            foreach (var behavior in CurrentBehaviors())
            {
                behavior.OnChartMouseLeftButtonUp(e, point);
            }
        }

        /// <inheritdoc />
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var point = PlotPoint(e);
            foreach (var behavior in CurrentBehaviors())
            {
                behavior.OnChartMouseWheel(e, point);
            }
        }

        /// <inheritdoc />
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            foreach (var behavior in CurrentBehaviors())
            {
                behavior.OnChartLostMouseCapture();
            }
        }

        /// <summary>
        /// For each axis: the whole range from Minimum/Maximum or the extremes of the visible
        /// series drawn against it, then the visible range from the axis.
        /// </summary>
        private void UpdateRanges(Size plotSize)
        {
            var series = (Series ?? Enumerable.Empty<ChartSeries>()).ToList();
            foreach (var item in series)
            {
                item.EnsureData();
            }
            foreach (var axis in _axes)
            {
                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;
                foreach (var item in series.OfType<XyDataSeries>().Where(a => a.Visibility == Visibility.Visible))
                {
                    var vertical = axis.IsVertical;
                    if ((vertical ? YAxisOf(item) : XAxisOf(item)) != axis)
                    {
                        continue;
                    }
                    for (var i = 0; i < item.XValues.Count; i++)
                    {
                        if (item.IsValidPoint(i))
                        {
                            var value = vertical ? item.YValues[i] : item.XValues[i];
                            min = Math.Min(min, value);
                            max = Math.Max(max, value);
                        }
                    }
                }
                var start = axis.Minimum is double minimum && !double.IsNaN(minimum) ? minimum : double.IsInfinity(min) ? 0 : min;
                var end = axis.Maximum is double maximum && !double.IsNaN(maximum) ? maximum : double.IsInfinity(max) ? 1 : max;
                if (!(end > start))
                {
                    end = start + 1;
                }
                axis.ActualRange = new DoubleRange(start, end);
                // Called twice: a derived axis may settle its range over two calls (IpMathCharts'
                // NumericalAxisExt recomputes on every second one).
                axis.UpdateVisibleRange(plotSize);
                axis.UpdateVisibleRange(plotSize);
            }
        }

        /// <summary>
        /// Gathers the visual children again: axes, series, behaviors, header.
        /// </summary>
        private void RebuildChildren()
        {
            foreach (var child in _children)
            {
                switch (child)
                {
                    case ChartAxis axis:
                        axis.Area = null;
                        break;
                    case ChartSeries series:
                        series.Area = null;
                        break;
                    case ChartBehavior behavior:
                        behavior.Chart = null;
                        break;
                }
            }
            _children.Clear();
            _axes.Clear();
            foreach (var axis in CollectAxes())
            {
                if (AddChild(axis))
                {
                    axis.Area = this;
                    _axes.Add(axis);
                }
            }
            foreach (var series in Series ?? Enumerable.Empty<ChartSeries>())
            {
                series.Area = this;
                AddChild(series);
            }
            foreach (var behavior in Behaviors ?? Enumerable.Empty<ChartBehavior>())
            {
                behavior.Chart = this;
                AddChild(behavior);
            }
            _headerElement = HeaderElement();
            if (_headerElement != null)
            {
                AddChild(_headerElement);
            }
            InvalidateMeasure();
            InvalidateChart();
        }

        /// <summary>
        /// Adds a visual child unless it already belongs to another element; true when added.
        /// </summary>
        private bool AddChild(Visual child)
        {
            if (child == null || VisualTreeHelper.GetParent(child) != null)
            {
                return false;
            }
            _children.Add(child);
            return true;
        }

        private UIElement HeaderElement()
        {
            var header = Header;
            if (header == null)
            {
                return null;
            }
            if (header is UIElement element)
            {
                return element;
            }
            _headerPresenter = _headerPresenter ?? new ContentPresenter { HorizontalAlignment = HorizontalAlignment.Center };
            _headerPresenter.Content = header;
            return _headerPresenter;
        }

        private Point PlotPoint(MouseEventArgs e)
        {
            return e.GetPosition(this) - (Vector)PlotRect.TopLeft;
        }

        private List<ChartBehavior> CurrentBehaviors()
        {
            return (Behaviors ?? Enumerable.Empty<ChartBehavior>()).ToList();
        }

        /// <summary>
        /// A visual painting the chart at the given size, for saving and printing.
        /// </summary>
        private Visual Snapshot(Size size)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(this), null, new Rect(size));
            }
            return visual;
        }

        private void OnSeriesChanged(ChartSeriesCollection oldValue, ChartSeriesCollection newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += OnCollectionChanged;
            }
            RebuildChildren();
        }

        private void OnBehaviorsChanged(ChartBehaviorsCollection oldValue, ChartBehaviorsCollection newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += OnCollectionChanged;
            }
            RebuildChildren();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildChildren();
        }

        private static void OnStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartBase)d).RebuildChildren();
        }

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartBase)d).OnSeriesChanged((ChartSeriesCollection)e.OldValue, (ChartSeriesCollection)e.NewValue);
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartBase)d).OnBehaviorsChanged((ChartBehaviorsCollection)e.OldValue, (ChartBehaviorsCollection)e.NewValue);
        }
    }
}
