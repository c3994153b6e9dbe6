/*
 * Measures how far a modeled response lies from a target. It gives an RMS mismatch over a channel
 * and its neighbors, and a one-step direction of -1, 0 or +1 for one channel. Frequencies come
 * from the injected provider. The MECO product channel count bounds the neighbor range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class ThreeGainTargetMatchDeltaCalculator : ITargetMatchDeltaCalculator
    {
        private readonly ITargetMatchFrequencyProvider _targetMatchFrequencyProvider;
        private readonly IChannelConfiguration _channelConfiguration;

        public ThreeGainTargetMatchDeltaCalculator(
            ITargetMatchFrequencyProvider targetMatchFrequencyProvider,
            IChannelConfiguration channelConfiguration)
        {
            _targetMatchFrequencyProvider = targetMatchFrequencyProvider.ThrowIfNull(nameof(targetMatchFrequencyProvider));
            _channelConfiguration = channelConfiguration.ThrowIfNull(nameof(channelConfiguration));
        }

        public double CalculateRmsForChannelWidthPlusSiblings(
            Spectrum responseSpectrum,
            Spectrum targetSpectrum,
            int channelIndex,
            int siblingChannelDistance)
        {
            // The range is clamped to valid channels. With 24 channels and distance 2, channel 0
            // covers 0..2, channel 10 covers 8..12 and channel 23 covers 21..23.
            var channelStartIndex = channelIndex - siblingChannelDistance;
            var channelEndingIndex = channelIndex + siblingChannelDistance;
            channelStartIndex = Math.Max(channelStartIndex, 0);
            channelEndingIndex = Math.Min(channelEndingIndex, _channelConfiguration.MecoProductChannels.Count - 1);

            //When we are getting frequencies we are only including rms frequencies not all frequency points.
            var rmsFrequencies = new List<int>();
            // Only RMS frequencies are gathered, in channel order.
            for (var i = channelStartIndex; i <= channelEndingIndex; i++)
            {
                rmsFrequencies.AddRange(_targetMatchFrequencyProvider.RmsFrequenciesWithinProductChannel(i));
            }

            var rmsMismatches = RootMeanSquareCalculator.CalculateUsingFrequencyList(
                new[] { responseSpectrum },
                new[] { targetSpectrum },
                rmsFrequencies);

            return rmsMismatches;
        }

        public int CalculateChannelNextMovement(Spectrum responseSpectrum, Spectrum targetSpectrum, int channelIndex)
        {
            // The RMS frequency at position channelIndex in the provider's list is looked up
            // directly.
            var frequency = _targetMatchFrequencyProvider.AllRmsFrequencies[channelIndex];

            double targetValueAtFrequency;
            if (!targetSpectrum.TryGetValue(frequency, out targetValueAtFrequency))
            {
                // If the target lacks that exact frequency, the nearest lower one is used. When
                // none is lower, LastOrDefault yields 0 and the first frequency is used instead.
                // With targets at 500 and 1000, 750 maps to 500 and 250 maps to 500.
                var inBetweenFrequency = targetSpectrum.Frequencies.LastOrDefault(f => f < frequency);
                if (inBetweenFrequency == 0)
                {
                    inBetweenFrequency = targetSpectrum.Frequencies.First();
                }

                targetValueAtFrequency = targetSpectrum[inBetweenFrequency];
            }

            // The comparison is exact, so any nonzero difference, however small, gives a full
            // step; only the sign matters.
            var result = responseSpectrum[frequency] - targetValueAtFrequency;
            if (result == 0)
            {
                return 0;
            }

            if (result > 0)
            {
                return -1; //We need a decrease coming toward the target
            }

            return 1; //We need an increase coming toward the target
        }
    }
}
