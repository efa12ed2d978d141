using System;


namespace EvlaLin.Settings
{
    /// <summary>
    ///     Represents a range from <typename name="TKey" /> to <typename name="TKey" />
    ///     with Value <typename name="TValue" />.
    /// </summary>
    /// <typeparam name="TKey">The key of this range.</typeparam>
    /// <typeparam name="TValue">The value for this range.</typeparam>
    public sealed class Range<TKey, TValue> : Range<TKey>
        where TKey : IComparable<TKey>
    {
        /// <summary>
        /// A range that also carries one value. Because of the internal constructor, only this
        /// assembly can create one.
        /// </summary>
        private readonly TValue value;

        /// <summary>
        ///     Creates a new range given the specified bounds and value.
        /// </summary>
        /// <param name="lowerBound"></param>
        /// <param name="upperBound"></param>
        /// <param name="value"></param>
        internal Range(TKey lowerBound, TKey upperBound, TValue value)
            : base(lowerBound, upperBound)
        {
            this.value = value;
        }

        /// <summary>
        ///     The value for this range.
        /// </summary>
        public TValue Value
        {
            // Returns the value stored at construction; it cannot change afterwards.
            get { return value; }
        }
    }
}
