// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. Behaviors are elements the chart lays over its plot area; the chart hands them
// its mouse input. ChartZoomPanBehavior zooms with the wheel, by a dragged rectangle or pans.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// Base of the chart behaviors.
    /// </summary>
    public abstract class ChartBehavior : FrameworkElement
    {
        /// <summary>
        /// The behavior is not hit-tested, so mouse events reach the chart itself.
        /// </summary>
        protected ChartBehavior()
        {
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The chart holding the behavior.
        /// </summary>
        internal ChartBase Chart { get; set; }

        /// <summary>Mouse moved; point is relative to the plot area.</summary>
        internal virtual void OnChartMouseMove(MouseEventArgs e, Point point)
        {
        }

        /// <summary>Mouse left the chart.</summary>
        internal virtual void OnChartMouseLeave()
        {
        }

        /// <summary>Left button pressed; point is relative to the plot area.</summary>
        internal virtual void OnChartMouseLeftButtonDown(MouseButtonEventArgs e, Point point)
        {
        }

        /// <summary>Left button released; point is relative to the plot area.</summary>
        internal virtual void OnChartMouseLeftButtonUp(MouseButtonEventArgs e, Point point)
        {
        }

        /// <summary>Wheel turned; point is relative to the plot area.</summary>
        internal virtual void OnChartMouseWheel(MouseWheelEventArgs e, Point point)
        {
        }

        /// <summary>The chart lost the mouse capture.</summary>
        internal virtual void OnChartLostMouseCapture()
        {
        }
    }

    /// <summary>
    /// The behaviors of a chart.
    /// </summary>
    public class ChartBehaviorsCollection : ObservableCollection<ChartBehavior>
    {
    }

    /// <summary>
    /// Which axes a zoom changes.
    /// </summary>
    public enum ZoomMode
    {
        /// <summary>Only the X axes.</summary>
        X,

        /// <summary>Only the Y axes.</summary>
        Y,

        /// <summary>Both.</summary>
        XY
    }

    /// <summary>
    /// Data of SfChart.SelectionZoomingDelta: the selected rectangle, and Cancel to skip the zoom.
    /// </summary>
    public class SelectionZoomingDeltaEventArgs : EventArgs
    {
        /// <summary>
        /// The selected rectangle, relative to the plot area.
        /// </summary>
        public Rect ZoomRect { get; internal set; }

        /// <summary>
        /// Set to true to leave the zoom unchanged.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Zooms the chart's axes with the mouse wheel or a dragged rectangle, or pans them by a drag.
    /// </summary>
    public class ChartZoomPanBehavior : ChartBehavior
    {
        /// <summary>Identifies <see cref="ZoomMode"/>.</summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register(
            nameof(ZoomMode), typeof(ZoomMode), typeof(ChartZoomPanBehavior), new PropertyMetadata(ZoomMode.XY));

        /// <summary>Identifies <see cref="EnableMouseWheelZooming"/>.</summary>
        public static readonly DependencyProperty EnableMouseWheelZoomingProperty = DependencyProperty.Register(
            nameof(EnableMouseWheelZooming), typeof(bool), typeof(ChartZoomPanBehavior), new PropertyMetadata(true));

        /// <summary>Identifies <see cref="EnablePanning"/>.</summary>
        public static readonly DependencyProperty EnablePanningProperty = DependencyProperty.Register(
            nameof(EnablePanning), typeof(bool), typeof(ChartZoomPanBehavior), new PropertyMetadata(true));

        /// <summary>Identifies <see cref="EnableSelectionZooming"/>.</summary>
        public static readonly DependencyProperty EnableSelectionZoomingProperty = DependencyProperty.Register(
            nameof(EnableSelectionZooming), typeof(bool), typeof(ChartZoomPanBehavior), new PropertyMetadata(false));

        /// <summary>Identifies <see cref="ResetOnDoubleTap"/>.</summary>
        public static readonly DependencyProperty ResetOnDoubleTapProperty = DependencyProperty.Register(
            nameof(ResetOnDoubleTap), typeof(bool), typeof(ChartZoomPanBehavior), new PropertyMetadata(true));

        /// <summary>Smallest ZoomFactor a zoom sets.</summary>
        private const double MinZoomFactor = 0.0001;

        /// <summary>Smallest selection, in pixels, that zooms.</summary>
        private const double MinSelection = 3;

        private bool _dragging;
        private Point _dragStart;
        private Point _lastPoint;
        private Rect? _selection;

        /// <summary>
        /// Which axes the zooms change.
        /// </summary>
        public ZoomMode ZoomMode
        {
            get => (ZoomMode)GetValue(ZoomModeProperty);
            set => SetValue(ZoomModeProperty, value);
        }

        /// <summary>
        /// The wheel zooms around the pointer.
        /// </summary>
        public bool EnableMouseWheelZooming
        {
            get => (bool)GetValue(EnableMouseWheelZoomingProperty);
            set => SetValue(EnableMouseWheelZoomingProperty, value);
        }

        /// <summary>
        /// A left-button drag moves the zoomed view (when selection zooming is off).
        /// </summary>
        public bool EnablePanning
        {
            get => (bool)GetValue(EnablePanningProperty);
            set => SetValue(EnablePanningProperty, value);
        }

        /// <summary>
        /// A left-button drag selects a rectangle to zoom to.
        /// </summary>
        public bool EnableSelectionZooming
        {
            get => (bool)GetValue(EnableSelectionZoomingProperty);
            set => SetValue(EnableSelectionZoomingProperty, value);
        }

        /// <summary>
        /// A double click resets the zoom.
        /// </summary>
        public bool ResetOnDoubleTap
        {
            get => (bool)GetValue(ResetOnDoubleTapProperty);
            set => SetValue(ResetOnDoubleTapProperty, value);
        }

        /// <summary>
        /// Shows the whole range of every axis of the chart again.
        /// </summary>
        public void Reset()
        {
            var chart = Chart;
            if (chart == null)
            {
                return;
            }
            foreach (var axis in chart.Axes)
            {
                axis.ZoomFactor = 1;
                axis.ZoomPosition = 0;
            }
            chart.InvalidateChart();
        }

        internal override void OnChartMouseWheel(MouseWheelEventArgs e, Point point)
        {
            var chart = Chart;
            var plot = chart?.PlotRect.Size ?? Size.Empty;
            if (!EnableMouseWheelZooming || plot.IsEmpty || plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }
            // Each notch up shows 80% of the range; the value under the pointer stays in place.
            var scale = Math.Pow(0.8, e.Delta / 120.0);
            var pivotX = Clamp(point.X / plot.Width, 0, 1);
            var pivotY = Clamp(1 - point.Y / plot.Height, 0, 1);
            foreach (var axis in chart.Axes)
            {
                if (ZoomsAxis(axis))
                {
                    var start = (axis.IsVertical ? pivotY : pivotX) * (1 - scale);
                    ShowPart(axis, start, start + scale);
                }
            }
            e.Handled = true;
        }

        internal override void OnChartMouseLeftButtonDown(MouseButtonEventArgs e, Point point)
        {
            var chart = Chart;
            if (chart == null)
            {
                return;
            }
            if (e.ClickCount == 2 && ResetOnDoubleTap)
            {
                Reset();
                return;
            }
            if ((EnableSelectionZooming || EnablePanning) && chart.IsInsidePlot(point) && chart.CaptureMouse())
            {
                _dragging = true;
                _dragStart = point;
                _lastPoint = point;
            }
        }

        internal override void OnChartMouseMove(MouseEventArgs e, Point point)
        {
            if (!_dragging)
            {
                return;
            }
            if (EnableSelectionZooming)
            {
                _selection = SelectionRect(point);
                InvalidateVisual();
            }
            else
            {
                Pan(point - _lastPoint);
                _lastPoint = point;
            }
        }

        internal override void OnChartMouseLeftButtonUp(MouseButtonEventArgs e, Point point)
        {
            if (!_dragging)
            {
                return;
            }
            var selection = EnableSelectionZooming ? SelectionRect(point) : (Rect?)null;
            EndDrag();
            Chart?.ReleaseMouseCapture();
            if (selection.HasValue)
            {
                ZoomTo(selection.Value);
            }
        }

        internal override void OnChartLostMouseCapture()
        {
            EndDrag();
        }

        /// <summary>
        /// Draws the rectangle being selected.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (_selection.HasValue)
            {
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 0, 120, 215)),
                    new Pen(new SolidColorBrush(Color.FromRgb(0, 120, 215)), 1), _selection.Value);
            }
        }

        private void EndDrag()
        {
            _dragging = false;
            if (_selection.HasValue)
            {
                _selection = null;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The rectangle from the drag start to point, inside the plot; in X mode it spans the
        /// plot's height and in Y mode its width.
        /// </summary>
        private Rect SelectionRect(Point point)
        {
            var plot = Chart.PlotRect.Size;
            var left = Clamp(Math.Min(_dragStart.X, point.X), 0, plot.Width);
            var right = Clamp(Math.Max(_dragStart.X, point.X), 0, plot.Width);
            var top = Clamp(Math.Min(_dragStart.Y, point.Y), 0, plot.Height);
            var bottom = Clamp(Math.Max(_dragStart.Y, point.Y), 0, plot.Height);
            if (ZoomMode == ZoomMode.X)
            {
                top = 0;
                bottom = plot.Height;
            }
            else if (ZoomMode == ZoomMode.Y)
            {
                left = 0;
                right = plot.Width;
            }
            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Zooms to the selected rectangle unless it is under MinSelection pixels along a zoomed
        /// direction (a click) or a SelectionZoomingDelta handler cancels.
        /// </summary>
        private void ZoomTo(Rect selection)
        {
            var chart = Chart;
            var plot = chart.PlotRect.Size;
            if (plot.Width <= 0 || plot.Height <= 0
                || (ZoomMode != ZoomMode.Y && selection.Width < MinSelection)
                || (ZoomMode != ZoomMode.X && selection.Height < MinSelection))
            {
                return;
            }
            if (!chart.RaiseSelectionZoomingDelta(selection))
            {
                return;
            }
            foreach (var axis in chart.Axes)
            {
                if (!ZoomsAxis(axis))
                {
                    continue;
                }
                var start = axis.IsVertical ? 1 - selection.Bottom / plot.Height : selection.Left / plot.Width;
                var end = axis.IsVertical ? 1 - selection.Top / plot.Height : selection.Right / plot.Width;
                ShowPart(axis, start, end);
            }
        }

        /// <summary>
        /// Moves the visible ranges so the plot follows the pointer.
        /// </summary>
        private void Pan(Vector delta)
        {
            var plot = Chart.PlotRect.Size;
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }
            foreach (var axis in Chart.Axes)
            {
                if (ZoomsAxis(axis))
                {
                    var shift = axis.IsVertical ? delta.Y / plot.Height : -delta.X / plot.Width;
                    ShowPart(axis, shift, 1 + shift);
                }
            }
        }

        private bool ZoomsAxis(ChartAxis axis)
        {
            return axis.IsVertical ? ZoomMode != ZoomMode.X : ZoomMode != ZoomMode.Y;
        }

        /// <summary>
        /// Zooms the axis to the part of its visible range between the shares start and end
        /// (0 is the visible start, 1 its end). The part is turned into ZoomFactor and
        /// ZoomPosition of the whole range, as the visible range need not be a plain share of it
        /// (a derived axis may widen it to round values).
        /// </summary>
        private static void ShowPart(ChartAxis axis, double start, double end)
        {
            var visible = axis.VisibleRange;
            var actual = axis.ActualRange;
            if (visible.IsEmpty || actual.IsEmpty || !(actual.Delta > 0))
            {
                return;
            }
            var from = visible.Start + start * visible.Delta;
            var to = visible.Start + end * visible.Delta;
            SetZoom(axis, (to - from) / actual.Delta, (from - actual.Start) / actual.Delta);
        }

        /// <summary>
        /// Sets ZoomFactor within (0, 1] and ZoomPosition within [0, 1 - ZoomFactor]; a factor
        /// near 1 becomes exactly 1, the whole range.
        /// </summary>
        private static void SetZoom(ChartAxis axis, double factor, double position)
        {
            factor = factor > 0.999 ? 1 : Math.Max(MinZoomFactor, factor);
            axis.ZoomFactor = factor;
            axis.ZoomPosition = factor == 1 ? 0 : Clamp(position, 0, 1 - factor);
        }

        private static double Clamp(double value, double min, double max)
        {
            return double.IsNaN(value) ? min : Math.Max(min, Math.Min(max, value));
        }
    }
}
