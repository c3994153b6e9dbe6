using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Manages compression/gain settings for a preset and provides meta data for rules as well as inquiry APIs.
    /// </summary>
    public interface IMecoFeaturePreset : IFeaturePreset, IMecoControls
    {
        /// <summary>
        /// Gets the gain provided by fast compressor
        /// </summary>
        IAdjustment<int> FastCompressorGain { get; }

        /// <summary>
        /// Exposed only as a read-only adjustment, so unlike FastCompressorGain and Expansion it
        /// cannot be set through this preset interface.
        /// </summary>
        IReadOnlyAdjustment<bool> FastCompressorSpeechPresenceProbabilityLimiterEnabled { get; }

        /// <summary>
        /// Gets the expansion value of the Fitting.
        /// </summary>
        IAdjustment<int> Expansion { get; }

        /// <summary>
        /// Gets a value indicating whether this instance fast compressor channel mask enabled.
        /// </summary>
        IAdjustment<bool> IsFastCompressorChannelMaskActive { get; }

        /// <summary>
        /// Get gains from the fast compressor.
        /// </summary>
        /// <returns>A collection of fast compressor gain values.</returns>
        IReadOnlyList<double> GetGainProvidedByFastCompressor();

        /// <summary>
        /// Apply compression ratio rules.
        /// </summary>
        void ApplyCompressionRatioRules();

        /// <summary>
        /// Updates OCL threshold maximum values.
        /// </summary>
        /// <param name="oclThresholdMaximumValues">The ocl threshold maximum values.</param>
        void UpdateOclThresholdMaximumValues(IReadOnlyList<double> oclThresholdMaximumValues);
    }
}
