/*
 * Extension methods that build chart series from DataTemplates in the main window's resources and
 * append them to a Syncfusion series collection; ResHelper does the resource lookups.
 */
using System;
using System.Drawing;
using System.Windows;
using IpFuncLib.Helpers;
using Spectr.Functions;
using Spectr.Models;
using Syncfusion.UI.Xaml.Charts;

namespace Spectr.Helpers
{
    public static class SfChartMultiExt
    {
        /// <summary>
        /// If the template's content is not a FastLineSeries, nothing is added and no error is
        /// raised. A null sourcePoints keeps the template's ItemsSource, and a default colour keeps
        /// the template's Interior.
        /// </summary>
        public static void AddLineWithTemplate(this ChartSeriesCollection target,
            string templateName, bool showTrackball,
            SignalPoints sourcePoints = null, Color brushColor = default(Color))
        {
            if (!(ResHelper.DataTemplate(templateName).LoadContent() is FastLineSeries curve))
                return;

            curve.ShowTrackballInfo = showTrackball;
            if (sourcePoints != null)
                curve.ItemsSource = sourcePoints;

            if (brushColor != default(Color))
                curve.Interior = new System.Windows.Media.SolidColorBrush(brushColor.ToMediaColor());

            target.Add(curve);
        }

        /// <summary>
        /// Same pattern for scatter series: content of any other type is silently skipped.
        /// </summary>
        public static void AddPointsWithTemplate(this ChartSeriesCollection target,
            string templateName,
            SignalPoints sourcePoints = null)
        {
            if (!(ResHelper.DataTemplate(templateName).LoadContent() is ScatterSeries points))
                return;

            if (sourcePoints != null)
                points.ItemsSource = sourcePoints;
            target.Add(points);
        }
    }

    public static class ResHelper
    {
        /// <summary>
        /// Looks only in the main window's resources. It throws ArgumentException when there is no
        /// main window or the key is missing, and the cast throws if the resource is not a
        /// DataTemplate.
        /// </summary>
        public static DataTemplate DataTemplate(string resourceKey)
        {
            return (DataTemplate)(Application.Current.MainWindow?.Resources[resourceKey] ??
                                  throw new ArgumentException("resourceKey"));
        }

        /// <summary>
        /// Unlike DataTemplate, this reads application-level resources and throws on a missing key
        /// or a wrong type.
        /// </summary>
        public static GridLength GridLength(string resourceKey)
        {
            return (GridLength)Application.Current.Resources[resourceKey];
        }
    }
}
