using System;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// This rule is used to set the adaptive tuning parameters for higher compression ratio
    /// instead of using the verbatim compression ratio between kneepoint 2 and 3.  To achieve
    /// higher compression ratio, we lower the gain at kneepoint 3.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="AdaptiveTuningOffsetDependsOnGainRuleBase" />.
    /// </remarks>
    public class AdaptiveTuningCompressionRatioRule : AdaptiveTuningOffsetDependsOnGainRuleBase
    {
        /// <summary>
        /// Supplies the moderate-environment gain-at-80 offset, so this rule builds on the limited
        /// offset computed by the gain offset rule rather than on the raw default offset.
        /// </summary>
        private readonly IAdaptiveTuningOffsetCalculator _adaptiveTuningOffsetCalculatorForModerate;
        private readonly double _defaultMaxCompressionRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdaptiveTuningCompressionRatioRule" /> class.
        /// </summary>
        /// <param name="productChannel">The product channel.</param>
        /// <param name="getStarNormalMecoPreset">The function to get Star Normal Meco preset.</param>
        /// <param name="adaptiveTuningParametersAccessor">The adaptive tuning parameters accessor.</param>
        /// <param name="modeledGainProvider">The modeled gain provider.</param>
        /// <param name="getGainLimitFunc">The function used to get the limit gain.</param>
        /// <param name="adaptiveTuningOffsetCalculatorForModerate">The adaptive tuning offset calculator for moderate.</param>
        /// <param name="defaultMaxCompressionRatio">The default maximum compression ratio.</param>
        public AdaptiveTuningCompressionRatioRule(IProductChannel productChannel, Func<IMecoFeaturePreset> getStarNormalMecoPreset, IAdaptiveTuningParametersAccessor adaptiveTuningParametersAccessor, IAdaptiveTuningModeledGainProvider modeledGainProvider, Func<int, double> getGainLimitFunc, IAdaptiveTuningOffsetCalculator adaptiveTuningOffsetCalculatorForModerate, double defaultMaxCompressionRatio)
            : base(productChannel, getStarNormalMecoPreset, adaptiveTuningParametersAccessor, modeledGainProvider, getGainLimitFunc)
        {
            _adaptiveTuningOffsetCalculatorForModerate = adaptiveTuningOffsetCalculatorForModerate.ThrowIfNull(nameof(adaptiveTuningOffsetCalculatorForModerate));
            _defaultMaxCompressionRatio = defaultMaxCompressionRatio;
        }

        /// <summary>
        /// Applies the actions of this rule to the specified at environment.  Every derived rule must implement this method
        /// to perform the action of this rule on set.
        /// </summary>
        /// <param name="atEnvironment">The AT environment.</param>
        /// <param name="isGainAtThresholdKneePointsUpdatesEnabled">If true, gain at threshold and kneepoint updates has been changed.</param>
        /// <param name="isCompressionRatioUpdatesEnabled">If true compression ratio updates has been changed.</param>
        protected override void ApplyForEnvironment(AdaptiveTuningEnvironment atEnvironment, bool isGainAtThresholdKneePointsUpdatesEnabled, bool isCompressionRatioUpdatesEnabled)
        {
            // This rule only writes the gain at 90 and the compression ratio, so it does nothing
            // when compression ratio updates are off for this environment.
            if (!isCompressionRatioUpdatesEnabled)
            {
                return;
            }

            // The cast assumes the preset also implements IModelInputMecoPreset; otherwise the
            // next line throws a null reference.
            var starNormalMecoPreset = GetStarNormalMecoPreset() as IModelInputMecoPreset;

            // The kneepoint 3 minus kneepoint 2 threshold gap, in input dB, that the new slope is
            // applied over; for example thresholds of 80 and 90 give 10.
            var starCompEffectiveRatio = starNormalMecoPreset.ThresholdKneepoint3[ProductChannel.Index] - starNormalMecoPreset.ThresholdKneepoint2[ProductChannel.Index];

            // Get the compression ratio of Star Moderate on the verbatim Kneepoints.
            var starModerateCompressionRatio = GetStarNormalMecoPreset().GetCompressionRatioFromKneepoint2ToKneepoint3(ProductChannel.Index, true);

            // Get the Max Gain of the Twin Channel.
            var gainLimit = GetGainLimitForProductChannelIndex(ProductChannel.Index);

            // Modeled gains and the gain limit are per product channel, so they are fetched once
            // outside the firmware-channel loop.
            var modeled2ccGain = Get2ccModeledGainForProductChannel(ProductChannel);

            // Loop through all firmware channel indexes under the same product channel only because
            // the same product has same compression ratio for all firmware channels.
            foreach (var firmwareChannelIndex in ProductChannel.FirmwareChannelIndexes)
            {
                // The compression ratio should not exceed the default maximum compression ratio, so
                // 0.5 is added to the initial compression ratio and the result is capped.
                var newCompressionRatio = (starModerateCompressionRatio + 0.5).LimitByUpperBound(_defaultMaxCompressionRatio);
                // Depends on the gain offset rule's limited gain-at-80 offset, so the compression
                // ratio step starts from the same limited kneepoint 2 gain.
                var offsetDigitalGainAt80InColumnTM = _adaptiveTuningOffsetCalculatorForModerate.GetModerateOffset(atEnvironment, firmwareChannelIndex, gainLimit, modeled2ccGain);

                // New kneepoint 3 gain equals kneepoint 2 gain plus the moderate offset plus the
                // threshold gap times the slope; for example 20 + 2 + 10 × (−0.5) = 17 if the
                // slope for the new ratio is −0.5.
                var newGain80 = GetProgrammedDigitalGain(AdaptiveTuningGain.DigitalGainAt80, firmwareChannelIndex) + offsetDigitalGainAt80InColumnTM + starCompEffectiveRatio * CompressionRatioExtensions.CalculateSlope(newCompressionRatio);

                // Despite its name, this is the programmed gain at kneepoint 3 (DigitalGainAt90).
                var gainAt80KP3 = this.GetProgrammedDigitalGain(AdaptiveTuningGain.DigitalGainAt90, firmwareChannelIndex);
                // The offset is the new kneepoint 3 gain minus the programmed one, clamped so
                // modeled gain at 90 plus the offset does not exceed the gain limit.
                var offsetDigitalGainAt80InRow5K = AdaptiveTuningOffsetDependsOnGainRuleBase.LimitOffsetByModeledGain(newGain80 - gainAt80KP3, modeled2ccGain[AdaptiveTuningGain.DigitalGainAt90], gainLimit);

                // Set the new gain in the same preset as the Star Normal.
                this.AdaptiveTuningParametersAccessor.SetOffset(atEnvironment, AdaptiveTuningGain.DigitalGainAt90, firmwareChannelIndex, offsetDigitalGainAt80InRow5K);

                // Set the new compression ratio in the same preset as the Star Normal.
                AdaptiveTuningParametersAccessor.SetCompressionRatio(atEnvironment, firmwareChannelIndex, newCompressionRatio);
            }
        }
    }
}
