/*
 * Converts between a compression ratio and the slope it gives above a threshold (slope = 1/ratio -
 * 1). Also checks whether a ratio is allowed under a maximum, and solves for the gain at one
 * threshold given the gain at the other.
 */
using System;

namespace PRINOZO.Common.Extensions.System {
    /// <summary>
    /// An extension class that simplifies the conversions between the
    /// various compression ratio representations, and also provides
    /// some additional convenience methods.
    /// </summary>
    public static class CompressionRatioExtensions {
        public const double DefaultMinimumCompressionRatio = 1.0;
        public const double DefaultToleranceFromMaximumSlope = 1e-06;

        /// <summary>
        /// Ratio 1 gives slope 0 and ratio 2 gives -0.5, and growing ratios approach -1.
        /// </summary>
        public static double CalculateSlope(double compressionRatio) =>
            1.0 / compressionRatio - 1.0;

        public static double CalculateCompressionRatio(this double lowerThreshold, double lowerGain, double upperThreshold, double upperGain) =>
            CalculateCompressionRatio(MathExtensions.CalculateSlope(lowerThreshold, lowerGain, upperThreshold, upperGain));

        public static double CalculateCompressionRatio(double slope) {
            // NaN is treated as no compression.
            if(double.IsNaN(slope)) {
                return 1.0;
            }

            // Slope -1 is the limit of an infinite ratio, so it maps straight to infinity instead
            // of dividing by zero.
            if(slope == -1.0) {
                return double.PositiveInfinity;
            }

            return 1.0 / (slope + 1.0);
        }

        public static bool IsValidCompressionRatio(this double compressionRatio, double maximumCompressionRatio, double toleranceFromMaximumSlope) {
            if(compressionRatio < 1.0) {
                return false;
            }

            if(compressionRatio.ApproximatelyEquals(1.0)) {
                return true;
            }

            if(compressionRatio <= maximumCompressionRatio) {
                return true;
            }

            // Above the maximum, a ratio still passes if its slope lies within the tolerance of
            // the maximum's slope. With maximum 10 (slope -0.9), ratio 10.00001 gives slope about
            // -0.9000001, a gap near 1e-7, which is under 1e-6.
            var slope = CalculateSlope(compressionRatio);
            var maxSlope = CalculateSlope(maximumCompressionRatio);
            return maxSlope - slope < toleranceFromMaximumSlope;
        }

        public static double GetLowerGainForCompressionRatio(double compressionRatio, double lowerThreshold, double upperThreshold, double upperGain) {
            var distance = Math.Abs(upperThreshold - lowerThreshold);
            // Thresholds -20 and -10, upper gain 0, ratio 2: distance 10, so 0 - 5 + 10 = 5;
            // GetUpperGainForCompressionRatio with lower gain 5 gives back 0.
            return upperGain - (distance / compressionRatio) + distance;
        }

        public static double GetUpperGainForCompressionRatio(double compressionRatio, double lowerThreshold, double upperThreshold, double lowerGain) {
            var distance = Math.Abs(upperThreshold - lowerThreshold);
            return lowerGain + (distance / compressionRatio) - distance;
        }
    }
}
