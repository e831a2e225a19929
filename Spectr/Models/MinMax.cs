/*
 * Holds a numeric range whose setters notify listeners only when a bound really changes. They
 * raise one event for the changed bound and one for the derived SpanAbs. SetRange assigns Min
 * before Max, so listeners can observe the intermediate state.
 */
using System;
using System.ComponentModel;
using PropertyChanged;

namespace Spectr.Models
{
    public class MinMax : INotifyPropertyChanged
    {
        private double _min;
        private double _max;

        public double Min
        {
            get => _min;
            set
            {
                // Comparison is exact, and NaN never equals itself, so assigning NaN always
                // notifies.
                if (_min == value) return;
                _min = value;
                OnPropertyChanged(nameof(SpanAbs));
                OnPropertyChanged(nameof(Min));
            }
        }
        public double Max
        {
            get => _max;
            set
            {
                if (_max == value) return;
                _max = value;
                OnPropertyChanged(nameof(SpanAbs));
                OnPropertyChanged(nameof(Max));
            }
        }

        /// <summary>
        /// Bound order is not enforced: Min 5 and Max 2 still give a span of 3.
        /// </summary>
        public double SpanAbs => Math.Abs(Max - Min);

        public void Reset() => SetRange(0.0, 0.0);

        public void SetRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
