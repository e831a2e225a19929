/*
 * Extends the chart trackball for spectrum graphs so each label shows only the frequency under the
 * cursor, in hertz. AddLabel saves the parsed point in CurrentPoint, then replaces ValueY with the
 * frequency text, so the amplitude is not displayed. The point is then handed to the base class
 * for drawing.
 */
using System;
using System.Windows;
using Spectr.Models;
using Syncfusion.UI.Xaml.Charts;
using IpFuncLib.Helpers;

namespace Spectr.ViewModels
{
    public class TrackBallBehaviorSpectr : ChartTrackBallBehavior
    {
        /// <summary>
        /// Labels are drawn for all series points under the cursor and do not take the series
        /// palette colours.
        /// </summary>
        public TrackBallBehaviorSpectr()
        {
            UseSeriesPalette = false;
            LabelDisplayMode = TrackballLabelDisplayMode.FloatAllPoints;
        }

        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register(
            "LabelFormat", typeof(string), typeof(TrackBallBehaviorSpectr), new PropertyMetadata(null));

        public Point3D CurrentPoint { get; private set; }

        public void ResetCurrentPoint()
        {
            CurrentPoint = null;
        }

        public string LabelFormat
        {
            get => (string)GetValue(LabelFormatProperty);
            set => SetValue(LabelFormatProperty, value);
        }

        protected override void AddLabel(object obj, ChartAlignment verticalAlignment,
            ChartAlignment horizontalAlignment, DataTemplate template, double x, double y)
        {
            if (!(obj is ChartPointInfo pointInfo))
                return;

            if (pointInfo.ValueY != null)
                CurrentPoint = new Point3D(double.Parse(pointInfo.ValueX), double.Parse(pointInfo.ValueY));

            pointInfo.ValueY = LocalizationHelper.ResourceText("graph_info_freq") + " ";
            // With the default null LabelFormat the frequency appears exactly as the ValueX text.
            // Otherwise it is parsed and reformatted.
            pointInfo.ValueY += LabelFormat == null ? pointInfo.ValueX : Convert.ToDouble(pointInfo.ValueX).ToString(LabelFormat);
            pointInfo.ValueY += LocalizationHelper.ResourceText("hertz");
            base.AddLabel(pointInfo, verticalAlignment, horizontalAlignment, template, x, y);
        }
    }
}
