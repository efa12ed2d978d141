using System;
using System.Collections.Generic;

namespace EvlaLin
{
    /// <summary>
    /// General extension methods.
    /// </summary>
    public static class RapidExtensions
    {
        /// <summary>
        /// The value limited to aMin..aMax.
        /// </summary>
        public static T Clamp<T>(this T aValue, T aMin, T aMax) where T : IComparable<T>
        {
            if (aValue.CompareTo(aMin) < 0) return aMin;
            if (aValue.CompareTo(aMax) > 0) return aMax;
            return aValue;
        }

        /// <summary>
        /// The items joined with ", ".
        /// </summary>
        public static string ToStringList<T>(this IEnumerable<T> aList)
        {
            return string.Join(", ", aList);
        }

        /// <summary>
        /// One item a line.
        /// </summary>
        public static string ToStringListNewLine<T>(this IEnumerable<T> aList)
        {
            return string.Join(Environment.NewLine, aList);
        }
    }
}
