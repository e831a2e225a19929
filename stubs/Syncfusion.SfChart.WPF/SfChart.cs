// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. SfChart is the cartesian chart: a horizontal PrimaryAxis under the plot, a
// vertical SecondaryAxis left of it, and a series' own YAxis on the far side.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// Cartesian chart; elements written inside it in XAML are added to Series.
    /// </summary>
    [ContentProperty("Series")]
    public class SfChart : ChartBase
    {
        /// <summary>Identifies <see cref="PrimaryAxis"/>.</summary>
        public static readonly DependencyProperty PrimaryAxisProperty = DependencyProperty.Register(
            nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), new PropertyMetadata(null, OnAxisChanged));

        /// <summary>Identifies <see cref="SecondaryAxis"/>.</summary>
        public static readonly DependencyProperty SecondaryAxisProperty = DependencyProperty.Register(
            nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), new PropertyMetadata(null, OnAxisChanged));

        /// <summary>
        /// The X axis, under the plot.
        /// </summary>
        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        /// <summary>
        /// The Y axis, left of the plot.
        /// </summary>
        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        internal override ChartAxis XAxisOf(ChartSeries series)
        {
            return PrimaryAxis;
        }

        internal override ChartAxis YAxisOf(ChartSeries series)
        {
            return series.YAxis ?? SecondaryAxis;
        }

        internal override List<ChartAxis> CollectAxes()
        {
            var axes = new List<ChartAxis>();
            Add(axes, PrimaryAxis, false, false);
            Add(axes, SecondaryAxis, true, false);
            foreach (var series in Series ?? new ChartSeriesCollection())
            {
                Add(axes, series.YAxis, true, true);
            }
            return axes;
        }

        private static void Add(List<ChartAxis> axes, ChartAxis axis, bool vertical, bool opposed)
        {
            if (axis != null && !axes.Contains(axis))
            {
                axis.IsVertical = vertical;
                axis.IsOpposed = opposed;
                axes.Add(axis);
            }
        }

        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfChart)d).OnAxesChanged();
        }
    }
}
