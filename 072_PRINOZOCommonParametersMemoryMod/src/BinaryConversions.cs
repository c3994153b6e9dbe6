using System;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    static class BinaryConversions
    {
        /// <summary>
        /// Converts compensation gain or decibel value into a "Binary Shift" value.
        /// </summary>
        /// <param name="value">The value to convert to a binary shift.</param>
        /// <returns>The converted binary shift value.</returns>
        public static double ToBinaryShift(double value)
        {
            // Gives the negated base-2 logarithm rounded to a whole number, so 0.25 gives 2 and 8
            // gives -3. Midpoints round away from zero.
            return -1.0 * Math.Round((Math.Log10(value) / Math.Log10(2.0)), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts compensation binary shift into a "Gain" value.
        /// </summary>
        /// <param name="value">The binary shift value.</param>
        public static double FromBinaryShift(double value)
        {
            // Inverse of ToBinaryShift for whole shifts: a shift of 2 gives 0.25 and -3 gives 8.
            return Math.Pow(2, (-1 * value));
        }
    }
}
