using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IpFuncLib.Helpers;
using Syncfusion.UI.Xaml.Charts;

namespace IpMathCharts
{
    /// <summary>
    /// Расширение для NumericalAxis, которое высчитывает стабильные 
    /// интервалы для оси графиков, вне зависимости от получаемых данных
    /// </summary>
    public class NumericalAxisExt : NumericalAxis
    {
        double _min, _max, _previousInterval = 1;
        Size _previousAvailableSize;
        
        /// <summary>
        /// DependencyProperty реализация SkipSeriesCount
        /// </summary>
        public static readonly DependencyProperty SkipSeriesCountProperty = DependencyProperty.Register(
            "SkipSeriesCount", typeof (int), typeof (NumericalAxisExt), new PropertyMetadata(0));

        /// <summary>
        /// Пропуск n первых серий
        /// </summary>
        public int SkipSeriesCount
        {
            get { return (int) GetValue(SkipSeriesCountProperty); }
            set { SetValue(SkipSeriesCountProperty, value); }
        }

        /// <summary>
        /// DependencyProperty реализация EmptyIntervals
        /// </summary>
        public static readonly DependencyProperty EmptyIntervalsProperty = DependencyProperty.Register(
            "EmptyIntervals", typeof (double), typeof (NumericalAxisExt), new PropertyMetadata(1.0));

        /// <summary>
        /// Промежуток интервалов для инициализации перерисовки
        /// </summary>
        public double EmptyIntervals
        {
            get { return (double) GetValue(EmptyIntervalsProperty); }
            set { SetValue(EmptyIntervalsProperty, value); }
        }
        
        /// <summary>
        /// "Перехватываем" вызов метода, получаем размер и перерисовываем график вручную ( если необходимо, в зависимости от условий )
        /// Стандартный CalculateVisibleRange высчитывает не совсем корректные интервалы
        /// за счет отбрасывания остатка
        /// </summary>
        /// <param name="availableSize">
        /// Размер контрола
        /// </param>
        protected override void CalculateVisibleRange(Size availableSize)
        {
            // The base range is kept while zoomed in, so the custom range only applies at full
            // view.
            base.CalculateVisibleRange(availableSize);
            if (ZoomFactor < 1)
            {
                return;
            }
            // Only every second call recomputes. Other calls keep the range the base method just
            // set.
            if (!_secondIterate)
            {
                _secondIterate = !_secondIterate;
                return;
            }
            _secondIterate = false;
            var chart = ReflectionHelper.PropertyGetValue<ChartAxis>(this, "Area") as SfChart;
            if (chart == null)
            {
                return;
            }
            List<double> sourceForRange = new List<double>();
            sourceForRange.AddRange(
                chart.Series.Skip(SkipSeriesCount).Where(d => d.Visibility == Visibility.Visible).SelectMany(d => ReflectionHelper.PropertyGetValue<XyDataSeries>(d, "YValues") as List<double>));
            double min, max;
            sourceForRange.MinMax(out min, out max);
            // The interval comes from the raw data range, and both ends are then snapped to its
            // multiples. For example, min -3.2 and max 7.1 with interval 2 become -4 and 8.
            double interval = CalculateNiceInterval(new DoubleRange(min, max), availableSize);
            min = RoundMin(min, interval);
            max = RoundMax(max, interval);
            // These count how many whole intervals the cached range reaches beyond the new data on
            // each side. A negative value means the data has gone past the cached range.
            var deltaMax = (_max - max) / interval;// сколько интервалов справа до макс  
            var deltaMin = (min - _min)/interval;// сколько интервалов слева до мин
            // The cached range and interval are replaced only if there is no range yet, the
            // control size changed, the data left the cached range, or the data shrank by
            // EmptyIntervals or more on a side. Otherwise the ticks stay fixed while live data
            // moves.
            if (VisibleRange.IsEmpty || (_previousAvailableSize != availableSize)
                || deltaMax >= EmptyIntervals || deltaMin >= EmptyIntervals || deltaMax < 0 || deltaMin < 0)
            {
                _min = min;
                _max = max;
                _previousAvailableSize = availableSize;
            }
            else
            {
                min = _min;
                max = _max;
                interval = _previousInterval;                
            }
            _previousInterval = interval;
            // The interval is written before VisibleRange so the new range is laid out with the
            // matching tick spacing.
            ReflectionHelper.PropertySetValue<ChartAxis>(this, "VisibleInterval", interval);            
            VisibleRange = new DoubleRange(min, max);
        }

        private static double RoundMax(double max, double visibleInterval)
        {
            return Math.Ceiling(max / visibleInterval) * visibleInterval;
        }

        private static double RoundMin(double min, double visibleInterval)
        {
            return Math.Floor(min / visibleInterval) * visibleInterval;
        }
        bool _secondIterate;
    }    
}
