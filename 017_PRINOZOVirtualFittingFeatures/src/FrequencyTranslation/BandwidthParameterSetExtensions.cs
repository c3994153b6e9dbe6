using System;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
    /// <summary>
    /// Extension methods for BandWidthParameterSet and custom BandwidthParameterSet objects.
    /// </summary>
    public static class BandwidthParameterSetExtensions
    {
        /// <summary>
        /// Check whether the given WarpingRatio/Splitting Frequency combination is a good match 
        /// with the custom bandwith parameter set.
        /// </summary>
        /// <param name="bandwidthParameterSet">The object to check</param>
        /// <param name="warpingRatio">The warping ratio to check with.</param>
        /// <param name="splittingFrequency">The splitting frequency to check with.</param>
        /// <returns>True when good match, else false.</returns>
        public static bool IsAGoodBandwidthParameterSetMatch(this BandwidthParameterSet bandwidthParameterSet, double warpingRatio, SplittingFrequency splittingFrequency)
        {
            // Warping ratios within 0.5 count as matching; for example 5.7 matches 5.3 but not
            // 5.2.
            const double EPSILON = 0.5;

            // A default set never matches, even when its ratio and splitting frequency would.
            var notNone = !bandwidthParameterSet.Equals(BandwidthParameterSet.Default);
            var nearWarping = Math.Abs(bandwidthParameterSet.WarpingRatio - warpingRatio) < EPSILON;
            var exactMatch = splittingFrequency == bandwidthParameterSet.SplittingFrequency;

            if (notNone && nearWarping && exactMatch)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the starting frequency for translation using the specified the bandwidth parameter set.
        /// </summary>
        /// <param name="bandwidthParameterSet">This <see cref="BandwidthParameterSet"/>.</param>
        /// <returns>The target starting frequency in hertz.</returns>
        public static int GetBandwidthTargetStartingFrequency(this BandwidthParameterSet bandwidthParameterSet)
        {
            // The knee plus the span from knee to splitting frequency divided by the ratio. For
            // knee 1000, 2500 Hz and ratio 5.0: 1000 + 1500 / 5.0 = 1300.
            var startingTarget =
                bandwidthParameterSet.KneeFrequency +
                (int)((int)bandwidthParameterSet.SplittingFrequency - bandwidthParameterSet.KneeFrequency) / bandwidthParameterSet.WarpingRatio;

            return (int)startingTarget;
        }
    }
}
