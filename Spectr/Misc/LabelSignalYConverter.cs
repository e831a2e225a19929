using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using IpFuncLib.Helpers;
using Spectr.Models;
using Spectr.ViewModels;

namespace Spectr.Misc
{
    /// <summary>
    /// Turns a signal marker into its label, e.g. "Point 1: 12.50m": the point's label text
    /// followed by its position in metres. Each label is recorded under the marker X truncated to
    /// int, which is what MeasureLengthWindow lists and parses.
    /// </summary>
    public class LabelSignalYConverter : IValueConverter
    {
        public MainViewModel ViewModel { get; set; }

        /// <summary>
        /// Where the labels are recorded; the view model's KnownMarkerPoints when not set.
        /// </summary>
        public Dictionary<int, string> KnownPoints { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Point3D point))
                return string.Empty;

            // Markers on the time axis sit at microseconds; the label always shows metres.
            var length = ViewModel == null || ViewModel.IsLengthScale
                ? point.X
                : AxisScaleConvertor.TimeScaleToCurrent(point.X, true, ViewModel.Velocity);

            // MeasureLengthWindow.CutLength reads the number between ": " and the meter word with
            // the current culture, so it is written here with the current culture too.
            var text = point.LabelText + length.ToString("f02") + LocalizationHelper.ResourceText("meter");

            var knownPoints = KnownPoints ?? ViewModel?.KnownMarkerPoints;
            if (knownPoints != null)
                knownPoints[(int)point.X] = text;

            return text;
        }

        /// <summary>
        /// One-way only; converting back always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
