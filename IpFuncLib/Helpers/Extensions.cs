using System;
using System.Collections.Generic;
using System.Linq;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Plain extension methods; none names a WPF type.
    /// </summary>
    public static class Extensions
    {
        #region Sequences

        /// <summary>
        /// Runs the action on each item.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// Adds each item to the collection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// True when the sequence has no items.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// A new array with the values.
        /// </summary>
        public static double[] Copy(this IEnumerable<double> source)
        {
            return source.ToArray();
        }

        /// <summary>
        /// A new array with the first <paramref name="count"/> values (fewer if there are not as
        /// many).
        /// </summary>
        public static double[] Copy(this IEnumerable<double> source, int count)
        {
            return source.Take(count).ToArray();
        }

        /// <summary>
        /// A new array with the values, negated when <paramref name="invert"/> is true.
        /// </summary>
        public static double[] CopyInvert(this IEnumerable<double> source, bool invert)
        {
            return invert ? source.Select(v => -v).ToArray() : source.ToArray();
        }

        #endregion

        #region Strings and objects

        /// <summary>
        /// string.IsNullOrEmpty as an extension.
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The lines joined by line breaks.
        /// </summary>
        public static string MakeLines(this string[] lines)
        {
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Casts the object to <typeparamref name="T"/>.
        /// </summary>
        public static T To<T>(this object value)
        {
            return (T)value;
        }

        #endregion
    }
}
