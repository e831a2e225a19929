/*
 * Extends TracingChartItem with an axis range, a step value and a SeismicSpan kept equal to the
 * range's absolute span. Any property change on Range copies Range.SpanAbs into SeismicSpan, which
 * raises PropertyChanged only when the value actually differs. The reset command calls
 * Range.Reset.
 */
using IpFuncLib.Misc;

namespace Spectr.Models
{
    public class SeismicChartItem : TracingChartItem
    {

        private RelayCommand _cmdResetPoints;

        public AxisRange Range { get; } = new AxisRange();

        public RelayCommand CmdResetPoints
        {
            get => _cmdResetPoints;
            set
            {
                if (Equals(_cmdResetPoints, value))
                {
                    return;
                }
                _cmdResetPoints = value;
                OnPropertyChanged(nameof(CmdResetPoints));
            }
        }

        private double _step;

        public SeismicChartItem(int num) : base(num)
        {
            // The handler is wired here, so both constructors keep SeismicSpan following Range.
            CmdResetPoints = new RelayCommand(() => Range.Reset());
            Range.PropertyChanged += RangeOnPropertyChanged;
        }

        /// <summary>
        /// Runs this(num) first, so the command and the range handler exist before Data, Axis and
        /// FilePath are copied over.
        /// </summary>
        public SeismicChartItem(TracingChartItem traceChart) : this(traceChart.Num)
        {
            Data = traceChart.Data;
            Axis = traceChart.Axis;
            FilePath = traceChart.FilePath;
        }

        public double Step
        {
            get => _step;

            set
            {
                // Exact comparison: setting the same value raises no change notification.
                if (_step == value) return;
                _step = value;
                OnPropertyChanged(nameof(Step));
            }

        }

        private double _seismicSpan;

        private void RangeOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SeismicSpan = Range.SpanAbs;
        }

        public double SeismicSpan
        {
            get => _seismicSpan;
            set
            {
                if (_seismicSpan == value) return;
                _seismicSpan = value;
                OnPropertyChanged(nameof(SeismicSpan));
            }
        }
    }
}
