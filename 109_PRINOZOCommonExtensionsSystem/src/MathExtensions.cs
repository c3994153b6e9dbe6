using System;
using System.Runtime.CompilerServices;

namespace PRINOZO.Common.Extensions.System
{
    public static class MathExtensions
    {
        /// <summary>
        /// Finds the greatest common factor between two numbers.
        /// </summary>
        /// <remarks>
        /// This operation is defined only for positive integers. Returns <c>0</c> if either of <paramref name="a"/> and <paramref name="b"/> are zero or negative.
        /// </remarks>
        public static int FindGreatestCommonFactor(int a, int b)
        {
            if (a <= 0 || b <= 0)
            {
                return 0;
            }

            // Euclid's algorithm: 12 and 18 go to (18, 12), (12, 6), (6, 0), giving 6.
            while (b != 0)
            {
                var temp = b;
                b = a % b;
                a = temp;
            }

            return a;
        }

        /// <summary>
        /// Finds the lowest common denominator between two numbers.
        /// </summary>
        /// <remarks>
        /// This operation is defined only for positive integers. Returns <c>0</c> if either of <paramref name="a"/> and <paramref name="b"/> are zero or negative.
        /// </remarks>
        public static int FindLowestCommonDenominator(int a, int b)
        {
            if (a <= 0 || b <= 0)
            {
                return 0;
            }

            var gcd = FindGreatestCommonFactor(a, b);
            // Divides before multiplying to reduce overflow; 4 and 6 give (4/2)*6 = 12. Large
            // inputs can still overflow.
            return (a / gcd) * b;
        }

        /// <summary>
        /// Calculates the slope of a straight line defined by the points <c>(<paramref name="x1"/>, <paramref name="y1"/>)</c> and <c>(<paramref name="x2"/>, <paramref name="y2"/>)</c>.
        /// </summary>
        /// <remarks>
        /// Returns Not a Number if the line is vertical.
        /// </remarks>
        public static double CalculateSlope(double x1, double y1, double x2, double y2)
        {
            // A single point, where both coordinates match, also gives NaN.
            return (x1 == x2) ? double.NaN : (y1 - y2) / (x1 - x2);
        }

        /// <summary>
        /// Calculates the logarithm base 2 of an integer. Its value is equivalent to the most significant bit's position in the value.
        /// </summary>
        public static int LogBase2(this ulong input)
        {
            if (input == 0)
            {
                throw new InvalidOperationException("Cannot calculate the logarithm of 0.");
            }

            // Starts at -1 because the loop runs once per significant bit; 8 shifts four times and
            // gives 3.
            var exponent = -1;

            while (input > 0)
            {
                input = input >> 1;
                exponent++;
            }

            return exponent;
        }

        /// <summary>
        /// Raises 2 to the power of <paramref name="exponent"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long RaiseTwoToPower(this int exponent)
        {
            // C# masks the shift count to its low 6 bits, so an exponent of 64 gives 1 and 63
            // gives long.MinValue.
            return 1L << exponent;
        }
    }
}
