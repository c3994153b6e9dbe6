/*
 * Computes, for one limiting adjustment position, the contiguous range of limited-adjustment
 * positions whose gain keeps the compression ratio acceptable on every listed DSP channel. The
 * constructors turn the different threshold sources into per-channel functions. They store those
 * functions with the channel list, the maximum ratio and a slope tolerance, and hand the music and
 * environment context to the base rule. GetAllowedPositionRange reads the limiting gain once and
 * snapshots both thresholds per channel. It then walks the ordered limited positions, tests each
 * with GainLoudToSpeechCompressionRatioTranslator, and stops once the first valid run has ended.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class LimitPositionsBySingleCompressionConstraintRule : LimitPositionsByCompressionConstraintRule
    {
        /// <summary>
        /// Per-channel threshold sources, called anew on each GetAllowedPositionRange call, so
        /// provider-backed ones return the value the provider holds at that moment rather than at
        /// construction.
        /// </summary>
        private readonly Func<int, double> _limitedThresholdFunc;
        private readonly Func<int, double> _limitingThresholdFunc;
        /// <summary>
        /// Channels to check; a duplicate entry makes ToDictionary throw in
        /// GetAllowedPositionRange, and an empty list lets every position pass.
        /// </summary>
        private readonly IReadOnlyList<int> _dspChannels;
        private readonly double _maximumCompressionRatio;
        /// <summary>
        /// Passed unchanged to IsValidCompressionRatio; callers that omit it get 1e-06.
        /// </summary>
        private readonly double _toleranceFromMinimumSlope;

        /// <summary>
        /// Every public constructor ends here; the two threshold functions and the channel list are
        /// null-checked, while the dedicated-music check, environment getter and preset may be null
        /// and go to the base unchecked.
        /// </summary>
        private LimitPositionsBySingleCompressionConstraintRule(Func<int, double> limitedThresholdFunc, Func<int,
            double> limitingThresholdFunc, IEnumerable<int> dspChannels, Func<bool> isDedicatedMusic,
            Func<EnvironmentName> environmentFunc, IMusicFeaturePreset musicFeaturePreset, double maximumCompressionRatio,
            double toleranceFromMaximumSlope = 1e-06)
            : base(isDedicatedMusic, musicFeaturePreset, environmentFunc)
        {
            _limitedThresholdFunc = limitedThresholdFunc.ThrowIfNull(nameof(limitedThresholdFunc));
            _limitingThresholdFunc = limitingThresholdFunc.ThrowIfNull(nameof(limitingThresholdFunc));
            _dspChannels = dspChannels.ThrowIfNull(nameof(dspChannels)).AsReadOnlyList();
            _maximumCompressionRatio = maximumCompressionRatio;
            _toleranceFromMinimumSlope = toleranceFromMaximumSlope;
        }

        /// <summary>
        /// Takes threshold functions directly and supplies no music context, passing null for the
        /// dedicated-music check, environment getter and preset.
        /// </summary>
        public LimitPositionsBySingleCompressionConstraintRule(Func<int, double> limitedThresholdFunc,
            Func<int, double> limitingThresholdFunc, IEnumerable<int> dspChannels, double maximumCompressionRatio,
            double toleranceFromMinimumSlope = 1e-06)
            : this(limitedThresholdFunc , limitingThresholdFunc, dspChannels, null, null, null, maximumCompressionRatio,
                toleranceFromMinimumSlope)
        {
        }

        /// <summary>
        /// Limited threshold comes from a double-valued provider, limiting threshold from a plain
        /// function.
        /// </summary>
        public LimitPositionsBySingleCompressionConstraintRule(
            IParameterValueProviderCollection<IAcousticValuePair<double>> limitedThresholdParameterValueProvider,
            Func<int, double> limitingThresholdFunc, IEnumerable<int> dspChannels,
            double maximumCompressionRatio,
            double toleranceFromMaximumSlope = 1e-06)
            : this(ThresholdParameterValueProviderToFunc(limitedThresholdParameterValueProvider), limitingThresholdFunc, dspChannels,
                maximumCompressionRatio, toleranceFromMaximumSlope)
        {
        }

        /// <summary>
        /// Mirror of the previous overload: limited threshold from a function, limiting threshold
        /// from a provider.
        /// </summary>
        public LimitPositionsBySingleCompressionConstraintRule(Func<int, double> limitedThresholdFunc,
            IParameterValueProviderCollection<IAcousticValuePair<double>> limitingThresholdParameterValueProvider,
            IEnumerable<int> dspChannels,
            double maximumCompressionRatio,
            double toleranceFromMaximumSlope = 1e-06)
            : this(limitedThresholdFunc, ThresholdParameterValueProviderToFunc(limitingThresholdParameterValueProvider), dspChannels,
                maximumCompressionRatio, toleranceFromMaximumSlope)
        {
        }

        /// <summary>
        /// Both thresholds from double-valued providers; the optional music, preset and environment
        /// arguments are reordered into the private constructor's parameter order.
        /// </summary>
        public LimitPositionsBySingleCompressionConstraintRule(
            IParameterValueProviderCollection<IAcousticValuePair<double>> limitedThresholdParameterValueProvider,
            IParameterValueProviderCollection<IAcousticValuePair<double>> limitingThresholdParameterValueProvider,
            IEnumerable<int> dspChannels, double maximumCompressionRatio,
            Func<bool> isDedicatedMusic = null, IMusicFeaturePreset musicFeaturePreset = null,
            Func<EnvironmentName> environmentFunc = null,
            double toleranceFromMaximumSlope = 1e-06)
            : this(ThresholdParameterValueProviderToFunc(limitedThresholdParameterValueProvider), 
                ThresholdParameterValueProviderToFunc(limitingThresholdParameterValueProvider), dspChannels,
                isDedicatedMusic, environmentFunc, musicFeaturePreset, maximumCompressionRatio, toleranceFromMaximumSlope)
        {
        }

        /// <summary>
        /// Same as the double-provider overload but for int-valued providers, whose values the
        /// generic converter turns into doubles.
        /// </summary>
        public LimitPositionsBySingleCompressionConstraintRule(
            IParameterValueProviderCollection<IAcousticValuePair<int>> limitedThresholdParameterValueProvider,
            IParameterValueProviderCollection<IAcousticValuePair<int>> limitingThresholdParameterValueProvider,
            IEnumerable<int> dspChannels, double maximumCompressionRatio,
            Func<bool> isDedicatedMusic = null, IMusicFeaturePreset musicFeaturePreset = null,
            Func<EnvironmentName> environmentFunc = null,
            double toleranceFromMaximumSlope = 1e-06)
            : this(ThresholdParameterValueProviderToFunc(limitedThresholdParameterValueProvider),
                ThresholdParameterValueProviderToFunc(limitingThresholdParameterValueProvider), dspChannels,
                isDedicatedMusic, environmentFunc, musicFeaturePreset, maximumCompressionRatio, toleranceFromMaximumSlope)
        {
        }

        internal static Func<int, double> ThresholdParameterValueProviderToFunc<T>(
            IParameterValueProviderCollection<IAcousticValuePair<T> > thresholdParameterValueProvider)
        {
            thresholdParameterValueProvider.ThrowIfNull(nameof(thresholdParameterValueProvider));
            return ch => Convert.ToDouble(thresholdParameterValueProvider.ParameterValue[ch].AcousticValue, CultureInfo.InvariantCulture);
        }

        public override (int minPosition, int maxPosition) GetAllowedPositionRange(
                IReadOnlyAdjustment<int> limitingAdjustment,
                IEnumerable<KeyValuePair<int, IPositionItem>> orderedLimitedAdjustmentPositionItems,
                IReadOnlyList<int> limitingPositions = null)
        {
            // An explicit list must hold exactly one position, so an empty list is rejected rather
            // than treated like null; null falls back to the limiting adjustment's current
            // position.
            if (limitingPositions != null && limitingPositions.Count != 1)
            {
                throw new ArgumentException("Expected number of limiting positions is 1.", nameof(limitingPositions));
            }

            var limitingPosition = limitingPositions != null && limitingPositions.Count == 1
                ? limitingPositions[0]
                : limitingAdjustment.Position;

            // The limiting gain is the first parameter value stored at that position and is read
            // once for all channels and items.
            var limitingGain = (double)limitingAdjustment.PositionMap[limitingPosition].ParameterValues[0];

            // Thresholds are evaluated once per channel up front, so the inner loop does
            // dictionary lookups instead of repeated function calls.
            var limitedThreshold = _dspChannels.ToDictionary(ch => ch, ch => _limitedThresholdFunc(ch));
            var limitingThreshold = _dspChannels.ToDictionary(ch => ch, ch => _limitingThresholdFunc(ch));

            int? smallestAllowedPosition = null;
            int? largestAllowedPosition = null;
            // Items must arrive in position order for the result to be a range: with validity
            // false, true, true, false, true at keys 0 to 4, the loop records 1 as smallest and 2
            // as largest, then breaks at key 3 without seeing key 4.
            foreach (var item in orderedLimitedAdjustmentPositionItems)
            {
                var limitedGain = (double)item.Value.ParameterValues[0];
                var isValid = true;
                // A position is valid only if every channel's ratio passes; the first failing
                // channel ends the check for that item.
                foreach (var dspChannel in _dspChannels)
                {
                    var positionCompressionRatio = GainLoudToSpeechCompressionRatioTranslator.CalculateCompressionRatio(
                        limitedThreshold[dspChannel], limitedGain, limitingThreshold[dspChannel], limitingGain);
                    if (positionCompressionRatio.IsValidCompressionRatio(_maximumCompressionRatio, _toleranceFromMinimumSlope))
                    {
                        continue;
                    }

                    isValid = false;
                    break;
                }

                if (isValid)
                {
                    // Only the first valid key sets the lower bound; each later valid key in the
                    // run moves the upper bound.
                    if (!smallestAllowedPosition.HasValue)
                    {
                        smallestAllowedPosition = item.Key;
                    }

                    largestAllowedPosition = item.Key;
                }
                else if (smallestAllowedPosition.HasValue)
                {
                    // Once a valid run has started, the first invalid item ends the search, so
                    // only the first contiguous valid run is returned; invalid items before any
                    // valid one are simply skipped.
                    break;
                }
            }

            // If no item passed, including when the sequence is empty, both values are still null
            // when they reach ThrowIfHasNoValue.
            return (smallestAllowedPosition.ThrowIfHasNoValue(nameof(smallestAllowedPosition)),
                largestAllowedPosition.ThrowIfHasNoValue(nameof(largestAllowedPosition)));
        }
    }
}
