/*
 * Lets the user pick two point labels and shows the absolute difference between the lengths parsed
 * from them. Both lists are filled with the same strings, the first two are preselected, and the
 * result is computed once in the constructor and again on each selection change. "L = ?" is shown
 * when either selection is null or both strings are equal. The add-comment button passes the
 * displayed value to the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IpFuncLib.Helpers;
using Serilog;

namespace Spectr.Views
{
    public partial class MeasureLengthWindow
    {
        private readonly MeasureLengthCallback _callBack;

        public MeasureLengthWindow(Dictionary<int, string> mapDots, MeasureLengthCallback callBack)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            _callBack = callBack;

            FirstPointList.Items.Clear();
            SecondPointList.Items.Clear();
            foreach (var strPoint in mapDots.Values)
            {
                FirstPointList.Items.Add(strPoint);
                SecondPointList.Items.Add(strPoint);
            }

            FirstPointList.SelectedIndex = 0;
            SecondPointList.SelectedIndex = 1;
            UpdateMeasureLength();
        }

        private static float CutLength(string strPoint)
        {
            float length = 0;
            // The length is the text between ": " and the localized meter word. For "P: 12.5"
            // followed by that word, strStart is 3 and the substring is "12.5".
            var strStart = strPoint.IndexOf(": ", StringComparison.Ordinal) + 2;
            var end = strPoint.IndexOf(LocalizationHelper.ResourceText("meter"), StringComparison.Ordinal);
            var strLength = strPoint.Substring(strStart, end - strStart);
            // If parsing fails, the error is logged and the length stays 0.
            try
            {
                length = float.Parse(strLength);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            return length;
        }

        private void UpdateMeasureLength()
        {
            var firstPoint = (string)FirstPointList.SelectedItem;
            var secondPoint = (string)SecondPointList.SelectedItem;
            TextLength.Text = firstPoint == secondPoint || firstPoint == null || secondPoint == null ? "L = ?" : "L = " + Math.Abs(CutLength(firstPoint) - CutLength(secondPoint)).ToString("f02") + LocalizationHelper.ResourceText("meter");
        }

        private void PointList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateMeasureLength();
        }

        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            if (TextLength.Text != "L = ?")
            {
                // Substring(4) removes the four-character "L = " prefix, leaving the number and
                // unit.
                _callBack("L = L2 - L1 =" + TextLength.Text.Substring(4, TextLength.Text.Length - 4));
            }
        }
    }
}
