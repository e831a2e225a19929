/*
 * Extends the chart trackball so each signal-graph label shows the horizontal position in length
 * or time units, followed by the sample value. AddLabel records the hovered point in
 * CurrentPointInfo and CurrentPoint, rewrites ValueY into the finished two-line text, then passes
 * the point to the base class for drawing. The bindable LengthScale and LabelFormat properties
 * choose the unit texts and the position's number format.
 */
using System;
using System.Windows;
using Spectr.Properties;
using Spectr.Models;
using Syncfusion.UI.Xaml.Charts;
using IpFuncLib.Helpers;

namespace Spectr.ViewModels
{
    public class TrackBallBehaviorSignal : ChartTrackBallBehavior
    {
        /// <summary>
        /// Defaults to "0.00", so the position shows two decimals unless a binding supplies another
        /// format. A null format shows ValueX exactly as received.
        /// </summary>
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register(
            "LabelFormat", typeof(string), typeof(TrackBallBehaviorSignal), new PropertyMetadata("0.00"));

        public ChartPointInfo CurrentPointInfo
        {
            get; private set;
        }

        public Point3D CurrentPoint
        {
            get; private set;
        }

        public void ResetCurrentPoint()
        {
            CurrentPoint = null;
        }

        public string LabelFormat
        {
            get => (string)GetValue(LabelFormatProperty);
            set => SetValue(LabelFormatProperty, value);
        }

        public static readonly DependencyProperty LengthScaleProperty = DependencyProperty.Register(
            "LengthScale", typeof(bool), typeof(TrackBallBehaviorSignal), new PropertyMetadata(true));

        public bool LengthScale
        {
            get => (bool)GetValue(LengthScaleProperty);
            set => SetValue(LengthScaleProperty, value);
        }

        protected override void AddLabel(object obj, ChartAlignment verticalAlignment,
        ChartAlignment horizontalAlignment, DataTemplate template, double x, double y)
        {
            if (!(obj is ChartPointInfo pointInfo))
                return;

            CurrentPointInfo = pointInfo;

            // An item that is already a Point3D is kept as it is. Otherwise the point is rebuilt
            // by parsing the ValueX and ValueY strings, and double.Parse throws if either is not a
            // number in the current culture.
            if (pointInfo.Item is Point3D point3D)
                CurrentPoint = point3D;
            else if (pointInfo.ValueY != null)
                CurrentPoint = new Point3D(double.Parse(pointInfo.ValueX), double.Parse(pointInfo.ValueY));

            // ValueY is overwritten with the finished label text, so CurrentPoint has to be
            // captured before this line. If no point has been captured yet, the value stays blank.
            pointInfo.ValueY = LocalizationHelper.ResourceText(LengthScale ? "graph_info_length" : "graph_info_time")
                + " " + (LabelFormat == null ? pointInfo.ValueX : Convert.ToDouble(pointInfo.ValueX).ToString(LabelFormat))
                + LocalizationHelper.ResourceText(LengthScale ? "meter" : "mks") + Environment.NewLine
                + LocalizationHelper.ResourceText("graph_info_value") + " " + CurrentPoint?.Y.ToString("f06");
            base.AddLabel(pointInfo, verticalAlignment, horizontalAlignment, template, x, y);
        }
    }
}
