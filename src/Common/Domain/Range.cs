namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// An inclusive range of values.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public class Range<T> where T : IComparable<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Range{T}"/> class.
        /// </summary>
        /// <param name="min">The lowest value.</param>
        /// <param name="max">The highest value.</param>
        public Range(T min, T max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Gets the lowest value.
        /// </summary>
        public T Min { get; }

        /// <summary>
        /// Gets the highest value.
        /// </summary>
        public T Max { get; }

        /// <summary>
        /// Checks whether a value lies between two limits, both included.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="min">The lowest value.</param>
        /// <param name="max">The highest value.</param>
        /// <returns><see langword="true"/> when <paramref name="value"/> lies in [<paramref name="min"/>, <paramref name="max"/>].</returns>
        public static bool IsIn(T value, T min, T max) => value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
    }
}
