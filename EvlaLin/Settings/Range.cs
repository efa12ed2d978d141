using System;


namespace EvlaLin.Settings
{
    /// <summary>
    ///     Represents a closed range from <see cref="LowerBound" /> to <see cref="UpperBound" />;
    ///     both bounds are inclusive.
    /// </summary>
    /// <typeparam name="T">The type of the bounds.</typeparam>
    public class Range<T>
        where T : IComparable<T>
    {
        private readonly T lowerBound;
        private readonly T upperBound;

        /// <summary>
        ///     Creates a new range given the specified bounds.
        /// </summary>
        /// <param name="lowerBound">The lowest value in the range.</param>
        /// <param name="upperBound">The highest value in the range.</param>
        public Range(T lowerBound, T upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
        }

        /// <summary>
        ///     The lowest value in the range.
        /// </summary>
        public T LowerBound
        {
            get { return lowerBound; }
        }

        /// <summary>
        ///     The highest value in the range.
        /// </summary>
        public T UpperBound
        {
            get { return upperBound; }
        }

        /// <summary>
        ///     Reads "[lower - upper]", as RapidParameter.ToString shows it.
        /// </summary>
        public override string ToString()
        {
            return "[" + lowerBound + " - " + upperBound + "]";
        }
    }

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
