using System;

namespace PRINOZO.Common.Extensions.System
{
    public static class IntExtensions
    {
        public static byte[] ToBigEndianBytes(this int value, int wordSize = 4)
        {
            // Casting to uint keeps the bits, so -1 gives FF FF FF FF.
            return ((uint)value).ToBigEndianBytes(wordSize);
        }

        public static byte[] To24BitBigEndianInt(this int n)
        {
            // Only the low 3 bytes are kept; for 0x01020304 the result is 02 03 04.
            return n.ToBigEndianBytes(3);
        }

        /// <summary>
        /// Rounds toward zero to a multiple of n: 17 and 5 give 15, while -7 and 5 give -5. A zero
        /// n throws DivideByZeroException.
        /// </summary>
        public static int GreatestModuloN(this int x, int n)
        {
            return x - (x % n);
        }

        public static uint ToMobileCompliantUInt(this int x)
        {
            // Reinterprets the two's-complement bits; -1 gives 0xFFFFFFFF, the same as an
            // unchecked cast.
            return (x >= 0) ? (uint)x : (uint)(0xFFFFFFFF + x + 0x1);
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is negative, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static int ThrowIfNegative(this int value, string parameterName)
        {
            return value.ThrowIfLessThan(parameterName, 0);
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is outside the range defined by <paramref name="lowerBound"/> and <paramref name="upperBound"/>, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static int ThrowIfOutOfBounds(this int value, string parameterName, int lowerBound, int upperBound)
        {
            // Lower bound first; if lowerBound exceeds upperBound, every value throws.
            return value.ThrowIfLessThan(parameterName, lowerBound).ThrowIfGreaterThan(parameterName, upperBound);
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is less than <paramref name="lowerBound"/>, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static int ThrowIfLessThan(this int value, string parameterName, int lowerBound)
        {
            if (value < lowerBound)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be less than {lowerBound}."));
            }

            return value;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is greater than <paramref name="upperBound"/>, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static int ThrowIfGreaterThan(this int value, string parameterName, int upperBound)
        {
            if (value > upperBound)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be greater than {upperBound}."));
            }

            return value;
        }

        /// <summary>
        /// Returns <paramref name="value"/> if it is less than <paramref name="upperBound"/>, or <paramref name="upperBound"/> otherwise.
        /// </summary>
        public static int LimitByUpperBound(this int value, int upperBound)
        {
            return Math.Min(value, upperBound);
        }

        /// <summary>
        /// Returns <paramref name="value"/> if it is greater than <paramref name="lowerBound"/>, or <paramref name="lowerBound"/> otherwise.
        /// </summary>
        public static int LimitByLowerBound(this int value, int lowerBound)
        {
            return Math.Max(value, lowerBound);
        }

        /// <summary>
        /// Returns <paramref name="value"/> if it is within the bounds defined by <paramref name="lowerBound"/> and <paramref name="upperBound"/>;
        /// returns <paramref name="lowerBound"/> if <paramref name="value"/> is less than it, or <paramref name="upperBound"/> if <paramref name="value"/> is greater than it.
        /// </summary>
        public static int LimitByBounds(this int value, int lowerBound, int upperBound)
        {
            // If lowerBound exceeds upperBound the result is always upperBound.
            return value.LimitByLowerBound(lowerBound).LimitByUpperBound(upperBound);
        }
    }
}
