/*
 * Extension methods that round a double by its decimal magnitude and find the span of a sequence
 * of numbers.
 */
using System;
using System.Collections.Generic;

namespace IpMathCharts
{
    /// <summary>
    ///  Расширения для округления чисел
    /// </summary>
    public static class MathExtensions
    {
        public static double RoundToSignificantDigits(this double d, int digits)
        {
            // Zero returns early because Log10(0) is negative infinity. The scale puts d/scale in
            // [0.1, 1), so 1234 with 2 digits gives scale 10000, 0.1234 rounds to 0.12, and the
            // result is 1200.
            if (d == 0) return 0;
            var scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale * Math.Round(d / scale, digits);
        }

        public static double CeilingToSignificantDigits(this double d)
        {
            if (d == 0) return 0;
            // Only the leading digit survives: 1234 gives scale 1000 and 2000 here, or 1000 in the
            // Floor variant, while -1234 gives -1000 here.
            var scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))));
            return scale * Math.Ceiling(d / scale);
        }

        public static double FloorToSignificantDigits(this double d)
        {
            if (d == 0) return 0;
            var scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))));
            return scale * Math.Floor(d / scale);
        }

        public static void MinMax(this IEnumerable<double> source, out double min, out double max)
        {
            // Both bounds start at zero, not at the first element, so min never exceeds 0 and max
            // is never below 0, and an empty sequence yields 0 and 0.
            min = 0;
            max = 0;
            foreach (var x in source)
            {
                if (x < min)
                    min = x;
                if (x > max)
                    max = x;
            }
        }

        public static void MinMax<T>(this IEnumerable<T> source, Func<T, double> selector, out double min, out double max)
        {
            min = 0;
            max = 0;
            foreach (var x in source)
            {
                var checkedValue = selector(x);
                if (checkedValue < min)
                    min = checkedValue;
                if (checkedValue > max)
                    max = checkedValue;
            }
        }
    }
}
