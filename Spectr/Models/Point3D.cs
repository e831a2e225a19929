/*
 * Chart point with X, Y, a Z equal to Y clipped to zero or below, an optional label number and a
 * series name. Equality compares only X and Y, each within 0.00001.
 */
using IpFuncLib.Helpers;
using System;

namespace Spectr.Models
{
    public class Point3D : IEquatable<Point3D>
    {
        public Point3D(Point3D point)
        {
            X = point.X;
            Y = point.Y;
            // Z is recomputed from Y rather than copied: Y 3 gives Z 0, and Y -2 gives Z -2.
            Z = (point.Y > 0) ? 0 : point.Y;
            LabelNum = point.LabelNum;
            LineSeriesName = point.LineSeriesName;
        }
        
        public Point3D(double x, double y, string seriesName, int? labelNum = null)
        {
            X = x;
            Y = y;
            Z = (y > 0) ? 0 : y;
            LabelNum = labelNum;
            LineSeriesName = seriesName;
        }

        /// <summary>
        /// Y and Z stay 0 and the series name is empty.
        /// </summary>
        public Point3D(double x)
        {
            X = x;
            this.LineSeriesName = "";
        }

        public Point3D(double x, double y)
        {
            X = x;
            Y = y;
            Z = (y > 0) ? 0 : y;
            this.LineSeriesName = "";
        }
        
        /// <summary>
        /// Unlike the other constructors, Z stays 0 whatever Y is, and LineSeriesName stays null.
        /// </summary>
        public Point3D(Point2D point)
        {
            X = point.X;
            Y = point.Y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; }
        public int? LabelNum { get; set; }

        /// <summary>
        /// With LabelNum 3 this is the localized "dot_graph" text followed by "3: "; without a
        /// number, formatting null into "{0}" gives an empty string.
        /// </summary>
        public string LabelText =>
            string.Format(LabelNum.HasValue ? LocalizationHelper.ResourceText("dot_graph") + "{0}: " : "{0}", LabelNum);
        public string LineSeriesName { get; }

        public bool Equals(Point3D other)
        {
            return other != null && Math.Abs(this.X - other.X) < 0.00001 && Math.Abs(this.Y - other.Y) < 0.00001;
        }

        public override string ToString()
        {
            return "X=" + X + ";Y=" + Y;
        }

        public void SetX(double source)
        {
            X = source;
        }

        public void SetY(double source)
        {
            Y = source;
        }
    }
}
