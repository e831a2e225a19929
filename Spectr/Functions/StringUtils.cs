using System;
using System.Globalization;

namespace Spectr.Functions
{
    public static class StringUtils
    {
        /// <summary>
        /// The text of the number that starts at pos: the run of digits, signs, decimal separators
        /// and exponent letters from there. Empty when no number starts at pos.
        /// </summary>
        public static string FindNumber(string line, int pos)
        {
            var end = pos;
            while (end < line.Length && IsNumberChar(line[end]))
                end++;

            return line.Substring(pos, end - pos);
        }

        /// <summary>
        /// Parses a number written with a point or a comma as the decimal separator, surrounding
        /// white space allowed; throws FormatException on other text.
        /// </summary>
        public static double StringToFloat(string text)
        {
            return double.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date and time as one run of digits, "yyyyMMddHHmmss", for file names.
        /// </summary>
        public static string ToСontinuousString(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private static bool IsNumberChar(char c)
        {
            return c >= '0' && c <= '9' || c == '-' || c == '+' || c == '.' || c == ',' || c == 'e' || c == 'E';
        }
    }
}
