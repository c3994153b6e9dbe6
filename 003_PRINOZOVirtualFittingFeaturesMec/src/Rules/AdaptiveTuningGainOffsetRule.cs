using System;
using System.Collections.Generic;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// This rule is used to preserve AT gain increases and decreases by adding  the digital gain differences
    /// at 50, 80 and 90 between the presets to equivalent digital gain at 50 KP1, 80 KP2 and 90 KP3. Then use this
    /// as a new default offset of the AT in those places. Uses gain limit calculations to restrict any large gain
    /// increases seen in some patient fittings. This causes the moderate and loud environments to not change as much
    /// before reaching limited value.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="AdaptiveTuningOffsetDependsOnGainRuleBase" />.
    /// </remarks>
    public class AdaptiveTuningGainOffsetRule : AdaptiveTuningOffsetDependsOnGainRuleBase, IAdaptiveTuningOffsetCalculator
    {
        /// <summary>
        /// Caps the compression ratio between kneepoint pairs when the offsets differ across the
        /// three gains.
        /// </summary>
        private readonly double _defaultMaximumCompressionRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdaptiveTuningGainOffsetRule" /> class.
        /// </summary>
        /// <param name="productChannel">The product channel.</param>
        /// <param name="getStarNormalMecoPreset">The function to get Star Normal Meco preset.</param>
        /// <param name="adaptiveTuningParametersAccessor">The adaptive tuning parameters accessor.</param>
        /// <param name="modeledGainProvider">The modeled gain provider.</param>
        /// <param name="getGainLimitFunc">The function used to get the limit gain.</param>
        /// <param name="defaultMaximumCompressionRatio">The maximum compression ratio.</param>
        public AdaptiveTuningGainOffsetRule(IProductChannel productChannel, Func<IMecoFeaturePreset> getStarNormalMecoPreset, IAdaptiveTuningParametersAccessor adaptiveTuningParametersAccessor, IAdaptiveTuningModeledGainProvider modeledGainProvider, Func<int, double> getGainLimitFunc, double defaultMaximumCompressionRatio)
            : base(productChannel, getStarNormalMecoPreset, adaptiveTuningParametersAccessor, modeledGainProvider, getGainLimitFunc)
        {
            _defaultMaximumCompressionRatio = defaultMaximumCompressionRatio;
        }

        /// <summary>
        /// Gets the moderate offset.
        /// </summary>
        /// <param name="atEnvironment">The AT environment.</param>
        /// <param name="firmwareChannelIndex">Index of the firmware channel.</param>
        /// <param name="gainLimit">The gain limit.</param>
        /// <param name="modeled2ccGain">The modeled 2 CCA gain.</param>
        /// <returns>Offset gain.</returns>
        public double GetModerateOffset(AdaptiveTuningEnvironment atEnvironment, int firmwareChannelIndex, double gainLimit, Dictionary<AdaptiveTuningGain, double> modeled2ccGain)
        {
            // Recomputes the full limited offset set; only the value at 80 is returned, and
            // nothing is written.
            var ret = GetOffsetsWithLimitApplied(atEnvironment, firmwareChannelIndex, gainLimit, modeled2ccGain);
            return ret.DigitalGainAt80Offset;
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
            // When gain updates are off, this rule writes no offsets even if compression ratio
            // updates are on.
            if (!isGainAtThresholdKneePointsUpdatesEnabled)
            {
                return;
            }

            var gainLimit = GetGainLimitForProductChannelIndex(ProductChannel.Index);

            var modeled2ccGain = Get2ccModeledGainForProductChannel(ProductChannel);

            // Loop through all firmware channel indexes under the same product channel only because
            // the same product has same AT offsets for all firmware channels.
            foreach (var firmwareChannelIndex in ProductChannel.FirmwareChannelIndexes)
            {
                var offsetsWithLimitApplied = GetOffsetsWithLimitApplied(atEnvironment, firmwareChannelIndex, gainLimit, modeled2ccGain);

                // Save the offset gain with limit applied.
                AdaptiveTuningParametersAccessor.SetOffset(atEnvironment, AdaptiveTuningGain.DigitalGainAt50, firmwareChannelIndex, offsetsWithLimitApplied.DigitalGainAt50Offset);
                // The gain at 80 is always written here because the compression ratio rule reads
                // it back through GetModerateOffset.
                AdaptiveTuningParametersAccessor.SetOffset(atEnvironment, AdaptiveTuningGain.DigitalGainAt80, firmwareChannelIndex, offsetsWithLimitApplied.DigitalGainAt80Offset);
                // When compression ratio updates are on, the compression ratio rule owns the gain
                // at 90, so writing it here would conflict with that rule's value.
                if (!isCompressionRatioUpdatesEnabled)
                {
                    AdaptiveTuningParametersAccessor.SetOffset(atEnvironment, AdaptiveTuningGain.DigitalGainAt90, firmwareChannelIndex, offsetsWithLimitApplied.DigitalGainAt90Offset);
                }
            }
        }

        /// <summary>
        /// Returns offsets, relative to the programmed kneepoint gains, that land on achievable
        /// preset positions within the modeled gain limit.
        /// </summary>
        private (double DigitalGainAt50Offset, double DigitalGainAt80Offset, double DigitalGainAt90Offset) GetOffsetsWithLimitApplied(AdaptiveTuningEnvironment atEnvironment, int firmwareChannelIndex, double gainLimit, Dictionary<AdaptiveTuningGain, double> modeled2ccGain)
        {
            // Collects distinct default offsets; a count of 1 means all three gains shift equally
            // and the compression ratios do not change.
            var defaultOffsetSet = new HashSet<double>();
            var starNormalPreset = GetStarNormalMecoPreset();
            var starModeratePreset = starNormalPreset as IModelInputMecoPreset;

            // Threshold kneepoints are read by firmware channel index, while the position lookups
            // below use the product channel index.
            var gainAt50KP1verbatim = starModeratePreset.ThresholdKneepoint1[firmwareChannelIndex];
            var gainAt80KP2verbatim = starModeratePreset.ThresholdKneepoint2[firmwareChannelIndex];
            var gainAt90KP3verbatim = starModeratePreset.ThresholdKneepoint3[firmwareChannelIndex];

            // Dictionary to save the programmed digital gain of the Star Normal preset.
            var programmedGainGapDictionary = new Dictionary<AdaptiveTuningGain, double>();

            // Dictionary to save AT gain adjustment in moderate environment.
            var gainWithLimitDictionary = new Dictionary<AdaptiveTuningGain, double>();
            // The keys come from the modeled gain provider; the later lookups require it to
            // contain all three gains, or they throw KeyNotFoundException.
            foreach (var gain in modeled2ccGain.Keys)
            {
                var defaultOffset = this.AdaptiveTuningParametersAccessor.GetDefaultOffset(atEnvironment, gain, firmwareChannelIndex);

                // Add the offset (that AT makes) into a set.
                defaultOffsetSet.Add(defaultOffset);
                // GetProgrammedDigitalGain throws for any key other than the three kneepoint
                // gains.
                programmedGainGapDictionary[gain] = GetProgrammedDigitalGain(gain, firmwareChannelIndex);

                // Make sure that modeled gain(2cc) + AT's offset is less than the limit value.
                // If not, get a new limited offset.
                var limitedOffset = AdaptiveTuningOffsetDependsOnGainRuleBase.LimitOffsetByModeledGain(defaultOffset, modeled2ccGain[gain], gainLimit);

                // Gain is offset adding to the programmed gain on the Star Moderate.
                gainWithLimitDictionary[gain] = programmedGainGapDictionary[gain] + limitedOffset;
            }

            // Get the Star Normal's gain at Column T.
            var gain50KP1 = gainWithLimitDictionary[AdaptiveTuningGain.DigitalGainAt50];
            // Limited target gains at each kneepoint before snapping to an achievable position.
            var gain80KP2 = gainWithLimitDictionary[AdaptiveTuningGain.DigitalGainAt80];
            var gain90KP3 = gainWithLimitDictionary[AdaptiveTuningGain.DigitalGainAt90];

            // Get the nearest possible gain for the one in Star Normal at Column T.
            var gain50KP1verbatim = starNormalPreset.GetGainForPosition(starNormalPreset.FindClosestPositionForGain(gain50KP1, ProductChannel.Index));
            // Rounding to the closest position keeps each gain on a value the preset can actually
            // produce.
            var gain80KP2verbatim = starNormalPreset.GetGainForPosition(starNormalPreset.FindClosestPositionForGain(gain80KP2, ProductChannel.Index));
            var gain90KP3verbatim = starNormalPreset.GetGainForPosition(starNormalPreset.FindClosestPositionForGain(gain90KP3, ProductChannel.Index));

            // If the AT offset of the three gain make the CR in Column T too high, we need to rule out a
            // new gain for each of three gain: gain50, gain80, gain90 based on the KP1 gain, KP2 gain and KP3 gain.
            // Gain (50, 80 and 90) in column are calculated based on limited Column T gain.
            if (defaultOffsetSet.Count != 1)
            {
                // Use the KP1 gain and KP2 gain to update KP2 gain.
                var gainAt80Limit = CompressionRatioExtensions.GetUpperGainForCompressionRatio(this._defaultMaximumCompressionRatio, gainAt50KP1verbatim, gainAt80KP2verbatim, gain50KP1verbatim);
                // Kneepoint 2 gain is capped from above so the kneepoint 1 to 2 slope does not
                // exceed the maximum ratio, and bounded by the kneepoint 1 gain.
                gain80KP2verbatim = gain80KP2verbatim.LimitByBound(gainAt80Limit, gain50KP1verbatim);

                // Use the KP2 gain and KP3 gain to update KP3 gain.
                var gainAt90Limit = CompressionRatioExtensions.GetUpperGainForCompressionRatio(this._defaultMaximumCompressionRatio, gainAt80KP2verbatim, gainAt90KP3verbatim, gain80KP2verbatim);
                // Uses the already-bounded kneepoint 2 gain, so this step must follow the
                // kneepoint 2 bound.
                gain90KP3verbatim = gain90KP3verbatim.LimitByBound(gainAt90Limit, gain80KP2verbatim);
            }

            // Get the nearest possible position for the gain.
            var positionAt50KP1 = starNormalPreset.FindClosestPositionForGain(gain50KP1verbatim, ProductChannel.Index);
            // Bounded gains may fall between positions, so they are snapped again before the
            // offsets are computed.
            var positionAt80KP2 = starNormalPreset.FindClosestPositionForGain(gain80KP2verbatim, ProductChannel.Index);
            var positionAt90KP3 = starNormalPreset.FindClosestPositionForGain(gain90KP3verbatim, ProductChannel.Index);

            // Get the AT's offset(digital gain) which is calculated by value of gain subtracting gain in clinical spectrum.
            var digitalOffsetAt50Kp1 = GetOffsetByGainPositionAndParameterValue(programmedGainGapDictionary[AdaptiveTuningGain.DigitalGainAt50], positionAt50KP1);
            // Offset equals the position's gain minus the programmed gain; for example a position
            // gain of 24 against a programmed 20 gives an offset of 4.
            var digitalOffsetAt80Kp2 = GetOffsetByGainPositionAndParameterValue(programmedGainGapDictionary[AdaptiveTuningGain.DigitalGainAt80], positionAt80KP2);
            var digitalOffsetAt90Kp3 = GetOffsetByGainPositionAndParameterValue(programmedGainGapDictionary[AdaptiveTuningGain.DigitalGainAt90], positionAt90KP3);
            return new ValueTuple<double, double, double>(digitalOffsetAt50Kp1, digitalOffsetAt80Kp2, digitalOffsetAt90Kp3);
        }
    }
}
