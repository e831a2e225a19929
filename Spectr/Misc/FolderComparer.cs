using System.Collections.Generic;

namespace Spectr.Misc
{
    /// <summary>
    /// Orders folder names naturally: runs of digits compare by their numeric value, so "2"
    /// comes before "10"; other characters compare ignoring case.
    /// </summary>
    public class FolderComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return NaturalCompare(x, y);
        }

        /// <summary>
        /// Digit runs are compared without their leading zeros, first by length and then digit by
        /// digit, so numbers of any length compare by value. Names equal in this order fall back
        /// to ordinal order, so distinct names never compare as equal.
        /// </summary>
        internal static int NaturalCompare(string x, string y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            var i = 0;
            var j = 0;
            while (i < x.Length && j < y.Length)
            {
                int result;
                if (IsDigit(x[i]) && IsDigit(y[j]))
                {
                    var startX = i;
                    var startY = j;
                    while (i < x.Length && IsDigit(x[i]))
                        i++;
                    while (j < y.Length && IsDigit(y[j]))
                        j++;

                    var numberX = x.Substring(startX, i - startX).TrimStart('0');
                    var numberY = y.Substring(startY, j - startY).TrimStart('0');
                    result = numberX.Length != numberY.Length
                        ? numberX.Length.CompareTo(numberY.Length)
                        : string.CompareOrdinal(numberX, numberY);
                }
                else
                {
                    result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    i++;
                    j++;
                }

                if (result != 0)
                    return result;
            }

            // The name that is a prefix of the other comes first.
            var rest = (x.Length - i).CompareTo(y.Length - j);
            return rest != 0 ? rest : string.CompareOrdinal(x, y);
        }

        private static bool IsDigit(char c) => c >= '0' && c <= '9';
    }
}
