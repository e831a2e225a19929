using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Spectr.Helpers;
using Spectr.Models;
using Syncfusion.UI.Xaml.Charts;

namespace Spectr.Misc
{
    public static class MiscHelper
    {
        /// <summary>
        /// Format of the timestamp that StringUtils writes at the end of a signal file name.
        /// </summary>
        private const string FileNameDateTimeFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Adds a chart point; the series name tells later marker code which line the point
        /// belongs to.
        /// </summary>
        public static void AddPoint(this ICollection<Point3D> points, double x, double y, string seriesName = "")
        {
            points.Add(new Point3D(x, y, seriesName));
        }

        /// <summary>
        /// The parent folder and the file name, e.g. "Pile12\hit3.wav" for
        /// "D:\Data\Pile12\hit3.wav"; just the file name when there is no parent folder.
        /// </summary>
        public static string GetShortPath(string fullPath)
        {
            var fileName = Path.GetFileName(fullPath);
            var folderName = Path.GetFileName(Path.GetDirectoryName(fullPath));
            return string.IsNullOrEmpty(folderName) ? fileName : Path.Combine(folderName, fileName);
        }

        /// <summary>
        /// Number of spectrum lines to draw: PileHitProcess.SpectrLine, or 16 times as many for
        /// the extended spectrum, whose transform is 32768 samples long instead of 2048, so the
        /// same frequency range spans 16 times as many lines.
        /// </summary>
        public static int GetSpectrLinesCount(PileHitGraphParams parameters)
        {
            return parameters.IsExtendedSpectr ? PileHitProcess.SpectrLine * 16 : PileHitProcess.SpectrLine;
        }

        /// <summary>
        /// Reads the timestamp that StringUtils.ToСontinuousString put at the end of a file name,
        /// just before the extension; a full path is accepted. Null when the name does not end
        /// with 14 digits forming a valid date and time.
        /// </summary>
        public static DateTime? SignalFileNameToDt(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            string name;
            try
            {
                name = Path.GetFileNameWithoutExtension(fileName);
            }
            catch (ArgumentException)
            {
                // Characters that cannot appear in a path.
                return null;
            }

            var length = FileNameDateTimeFormat.Length;
            if (name.Length < length)
                return null;

            var stamp = name.Substring(name.Length - length);
            return DateTime.TryParseExact(stamp, FileNameDateTimeFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var result)
                ? result
                : (DateTime?)null;
        }

        /// <summary>
        /// Resets the zoom and pan of the chart through each of its zoom behaviours.
        /// </summary>
        public static void ScaleReset(SfChart chart)
        {
            foreach (var behavior in chart.Behaviors.OfType<ChartZoomPanBehavior>())
            {
                behavior.Reset();
            }
        }
    }
}
