/*
 * Extension helpers for a Syncfusion SfChart that pick the zoom axis from the pointer, convert the
 * pointer to axis values, render a chart holder to PNG and force a redraw. Both zoom-mode methods
 * turn the mouse position into axis values through MouseCoordinateToChartAxis and compare them
 * with each axis's visible range start, so a pointer left of or below the plot counts as being
 * over an axis.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IpFuncLib.Helpers;
using Syncfusion.UI.Xaml.Charts;

namespace IpMathCharts
{
    /// <summary>
    /// Методы расширения для SfChart
    /// </summary>
    public static class SfChartsHelper
    {
        /// <summary>
        /// Выставляет зум по осям
        /// </summary>
        public static void ChartByAxisZooming(this SfChart chart, MouseEventArgs e)
        {
            var zoomPanBehavior = chart.Behaviors.OfType<ChartZoomPanBehavior>().FirstOrDefault();
            // Nothing changes when the chart has no ChartZoomPanBehavior or wheel zooming is off.
            if (zoomPanBehavior == null || (!zoomPanBehavior.EnableMouseWheelZooming)) { return; }
            var xyValues = chart.MouseCoordinateToChartAxis(e);
            // A value below the primary axis start means the pointer is left of the plot, over the
            // vertical axis, so only Y zooms; this test wins when the pointer is also below the
            // plot.
            if (xyValues.X < chart.PrimaryAxis.VisibleRange.Start)
            {
                zoomPanBehavior.ZoomMode = ZoomMode.Y;
            }
            else if (xyValues.Y < chart.SecondaryAxis.VisibleRange.Start)
            {
                zoomPanBehavior.ZoomMode = ZoomMode.X;
            }
            else
            {
                zoomPanBehavior.ZoomMode = ZoomMode.XY;
            }           
        }

        /// <summary>
        /// Узнать корректные координаты графика, если указатель мыши был направлен на него
        /// </summary>
        public static Point MouseCoordinateToChartAxis(this SfChart chart, MouseEventArgs e)
        {
            Point p = new Point();
            // Pixel offsets are measured from the series clip rectangle's corner, minus the chart
            // margin and, when a header is set, its desired height, before PointToValue maps them
            // to values.
            p.X = e.GetPosition(chart).X - chart.SeriesClipRect.Left - chart.Margin.Left;
            p.Y = (e.GetPosition(chart).Y - chart.SeriesClipRect.Top - chart.Margin.Top) - (chart.Header?.To<UIElement>().DesiredSize.Height ?? 0);
            var pointerConvertedX = chart.PointToValue(chart.PrimaryAxis, p);
            var pointerConvertedY = chart.PointToValue(chart.SecondaryAxis, p);
            return new Point
            {
                X = pointerConvertedX,
                Y = pointerConvertedY
            };   
        }

        /// <summary>
        /// Возвращает зум по всей области, если указатель находится внутри области построения
        /// </summary>
        public static void DropZoomModeIfNeeded(this SfChart chart, MouseEventArgs e)
        {
           DropZoomModeIfNeeded(chart,MouseCoordinateToChartAxis(chart,e));
        }

        /// <summary>
        /// Возвращает зум по всей области, если указатель находится внутри области построения
        /// </summary>
        public static void DropZoomModeIfNeeded(this SfChart chart, Point xyValues)
        {
            // Uses <= where ChartByAxisZooming uses <, so a pointer exactly on an axis start
            // leaves the mode as it is.
            if (xyValues.X <= chart.PrimaryAxis.VisibleRange.Start
                ||  xyValues.Y <= chart.SecondaryAxis.VisibleRange.Start)
            {
                return;
            }
            var zoomPanBehavior = chart.Behaviors.OfType<ChartZoomPanBehavior>().FirstOrDefault();
            if (zoomPanBehavior == null) return;            
            zoomPanBehavior.ZoomMode = ZoomMode.XY;
        }

        /// <summary>
        /// Снимок чарта с определенным размером
        /// </summary>
        public static MemoryStream ShotGraph<T>(this T root, System.Drawing.Size size, Grid gridHolder) where T : Window
        {
            // First throws if the grid holds no SfChart.
            var dataChart = gridHolder.Children.OfType<SfChart>().First();
            var ms = new MemoryStream();

            // The bitmap is twice the requested size in pixels, so 400x300 gives 800x600.
            int width = size.Width * 2;
            int height = size.Height * 2;
            var source = PresentationSource.FromVisual(root);
            if (source?.CompositionTarget == null)
            {
                throw new Exception("Element render error");
            }
            var dpiX = source.CompositionTarget.TransformToDevice.M11 * 96;
            var dpiY = source.CompositionTarget.TransformToDevice.M22 * 96;
            var rtb = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Default);
            // Pixels are divided by the device scale to get layout units: at a scale of 1.25 (120
            // dpi), 800 pixels become 640 units, so the laid-out grid fills the bitmap.
            var layoutSize = new System.Windows.Size(width / source.CompositionTarget.TransformToDevice.M11, height / source.CompositionTarget.TransformToDevice.M22);
            gridHolder.Measure(layoutSize);
            gridHolder.Arrange(new Rect(layoutSize));
            dataChart.Save(null, null);
            rtb.Render(gridHolder);
            var encoder = new PngBitmapEncoder
            {
                Frames = { BitmapFrame.Create(rtb) }
            };
            // The stream is left positioned after the PNG data, so callers must rewind it before
            // reading and own its disposal.
            encoder.Save(ms);
            return ms;
        }

        /// <summary>
        /// Обновляет график
        /// </summary>
        public static void RefreshChart(this SfChart chart)
        {
            // Finds the non-public single-parameter UpdateArea method of ChartBase by reflection
            // and calls it with true; First throws if no such method exists.
            typeof(ChartBase).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(d => d.GetParameters().Length == 1)
                .First(d => d.Name == "UpdateArea")
                .Invoke(chart, new object[] { true });
        }

    }
}
