using System;

namespace EvlaLin.Settings
{
    /// <summary>
    ///     Represents a range from <paramref name="startIndex" /> to
    ///     <paramref name="startIndex" /> + Length with Values.  Where Length is size of <paramref name="values" />.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class RangeArray<T> : Range<int>
    {
        /// <summary>
        /// Both bounds are inclusive: start 5 with 3 values covers 5 to 7. An empty array gives an
        /// upper bound one below the start, and a null array throws on Length.
        /// </summary>
        private readonly T[] values;

        /// <summary>
        ///     Create a new range, given the startIndex and the values for
        ///     each index.
        /// </summary>
        /// <param name="startIndex">First index in this range.</param>
        /// <param name="values">Values for each index.</param>
        internal RangeArray(int startIndex, T[] values)
            : base(startIndex, startIndex + values.Length - 1)
        {
            this.values = values;
        }

        /// <summary>
        ///     The values out this range.
        /// </summary>
        public T[] Values
        {
            // Returns the stored array itself, so changes made by callers show up in this range.
            get { return values; }
        }
    }
}
