using System;

namespace PRINOZO.Common.Extensions.System {
    public static class DoubleExtensions {
        /// <summary>
        /// The integer part, as Fix does in Basic: 1.5 gives 1 and -1.5 gives -1.
        /// </summary>
        public static double Fix(this double arg) => Math.Truncate(arg);

        /// <summary>
        /// Clamps arg into [min, max]. A NaN passes through unchanged, because both comparisons are
        /// false.
        /// </summary>
        public static double Fix(this double arg, double min, double max = double.MaxValue) {
            if(arg < min) {
                arg = min;
            }
            if(arg > max) {
                arg = max;
            }
            return arg;
        }

        public const double DefaultEpsilon = 1e-15;
        /// <summary>
        /// Gets a value indicating whether the provided doubles are
        /// approximately equal, rather than just bitwise-equal to each other.
        /// </summary>
        /// <remarks>
        /// Those are generally the results you want, but sometimes you want to consider the 
        /// measurement uncertainty along with the user-friendly equals:
        /// 
        /// double a = 2.0;
        /// double b = 2.0000000000000040;
        /// bool equal = (abs(a - b) <= DBL_EPSILON * 10); // equal = true
        /// 
        /// DBL_EPSILON is just 2.22045E-16 so if your measurement uncertainty is insignificant
        /// compared to this uncertainty then just add some multiple of DBL_EPSILON or FLT_EPSILON 
        /// when comparing and see if that changes things. But never use == when comparing floats.
        /// </remarks>
        public static bool ApproximatelyEquals(this double a, double b) {
            // Values are equal - this will catch "Infinity" and Zero
            if (a == b) { return true; }
            // Infinities reach this line only when they differ from the other value, and NaN never
            // equals anything, so both give false.
            if (double.IsInfinity(a) || double.IsInfinity(b) ||
                double.IsNaN(a) || double.IsNaN(b)) { return false; }

            // Compare using epsilons at first
            return a.CompareUsingEpsilon(b, DefaultEpsilon) ||
                   a.CompareUsingUlps(b, 4);
        }

        /// <summary>
        /// Strict comparisons that treat nearly equal values as equal, so 2.0 is not greater than
        /// 2.0000000000000004.
        /// </summary>
        public static bool ApproximatelyGreaterThan(this double a, double b) =>
            a > b && !a.ApproximatelyEquals(b);

        public static bool ApproximatelyGreaterThanOrEqualTo(this double a, double b) =>
            a > b || a.ApproximatelyEquals(b);

        public static bool ApproximatelyLessThan(this double a, double b) =>
            a < b && !a.ApproximatelyEquals(b);

        public static bool ApproximatelyLessThanOrEqualTo(this double a, double b) =>
            a < b || a.ApproximatelyEquals(b);

        public static bool CompareUsingEpsilon(this double a, double b, double epsilon) {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Sign-matched doubles order the same way as their bit patterns, so the difference of the
        /// bits counts the representable values between them.
        /// </summary>
        private static bool CompareUsingUlps(this double a, double b, int maxUlpDifference) {
            long aInt = BitConverter.DoubleToInt64Bits(a);
            long bInt = BitConverter.DoubleToInt64Bits(b);

            // Values of opposite sign are never close under this measure, so +0.0 and -0.0 fail
            // here. They are caught earlier by ==.
            if (aInt.IsNegative() != bInt.IsNegative()) {
                return false;
            }

            if (Math.Abs(aInt - bInt) <= maxUlpDifference) {
                return true;
            }

            return false;
        }

        private static bool IsNegative(this long input) {
            return input < 0;
        }

        /// <summary>
        /// A negative value wraps to its two's-complement uint form. For example, -1.0 gives
        /// uint.MaxValue and -2.5 gives 4294967294.
        /// </summary>
        public static uint ToMobileCompliantUInt(this double x) {
            if(!(x < 0)) {
                return (uint)x;
            } else {
                return (uint)(uint.MaxValue + Math.Ceiling(x) + 1);
            }
        }

        public static double LimitByUpperBound(this double value, double upperBound) {
            return Math.Min(value, upperBound);
        }

        public static double LimitByLowerBound(this double value, double lowerBound) {
            return Math.Max(value, lowerBound);
        }

        /// <summary>
        /// When lowerBound exceeds upperBound, upperBound wins.
        /// </summary>
        public static double LimitByBound(this double value, double lowerBound, double upperBound) {
            return value.LimitByLowerBound(lowerBound).LimitByUpperBound(upperBound);
        }

        public static double ThrowIfOutOfBounds(this double value, string parameterName, double lowerBound, double upperBound) {
            return value.ThrowIfLessThan(parameterName, lowerBound).ThrowIfGreaterThan(parameterName, upperBound);
        }

        /// <summary>
        /// Because the check is approximate, a value only a few ulps below the bound does not
        /// throw.
        /// </summary>
        public static double ThrowIfLessThan(this double value, string parameterName, double lowerBound) {
            if (value.ApproximatelyLessThan(lowerBound)) {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be less than {lowerBound}."));
            }

            return value;
        }

        public static double ThrowIfGreaterThan(this double value, string parameterName, double upperBound) {
            if (value.ApproximatelyGreaterThan(upperBound)) {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be greater than {upperBound}."));
            }

            return value;
        }
    }
}
