using System;

namespace Vulpine
{
    /// <summary>
    /// A Range is a class like Line, but it deals with floating point numbers alone (not vectors).
    /// 
    /// The way to use a Range is to set its bounds by giving it the minimum and maximum values that 
    /// the Range should be able to include.
    /// In order to keep the Range updated with some value, call Range.Union(value).
    /// A Range can be used to arrange and compare numbers, as well as contain
    /// infinite types (by simply including positive/negative infinity at its max/min).
    /// </summary>
    public class Range
    {
        /// <summary>
        /// A maximum below the minimum collapses the range to zero length at the minimum. Example:
        /// (5, 2) becomes 5..5.
        /// </summary>
        public Range(float minimumValue, float maximumValue)
        {
            Min = minimumValue;
            if (maximumValue < minimumValue)
            {
                maximumValue = minimumValue;
            }
            Max = maximumValue;
        }
        public float Min, Max;

        /// <summary>
        /// Move the range by the value.
        /// </summary>
        public void Shift(float value)
        {
            Min += value;
            Max += value;
        }
        /// <summary>
        /// Returns whether a value is between min/max, inclusive.
        /// </summary>
        public bool Contains(float value)
        {
            return Data.InRange(value, Min, Max);
        }
        /// <summary>
        /// Useful for creating cascading ranges, which never overlap but are directly after each other.
        /// </summary>
        public Range GetAddition(float rangeAddition)
        {
            // The new range starts at this Max. A negative addition is clamped by the constructor,
            // so the result has zero length.
            return new Range(Max, Max + rangeAddition);
        }
        public float Length { get { return Max - Min; } }
        /// <summary>
        /// Recalculate the Min and Max based on the New Value. If the value falls between Min and Max,
        /// nothing changes.
        /// </summary>
        public void Union(float value)
        {
            // These are two independent ifs so a value can move only one bound. NaN compares false
            // and moves neither.
            if (value < Min)
            {
                Min = value;
            }
            if (value > Max)
            {
                Max = value;
            }
        }
    }
}
