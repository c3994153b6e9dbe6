/*
 * Supplies one RMS frequency per product channel, taken from the channel configuration. Every
 * product channel except the last contributes its own model center frequency. The last one
 * contributes the center frequency of its first firmware channel. The full list is built once and
 * cached, and each per-channel query returns a cached one-element list holding that channel's
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class TargetMatchFrequencyProvider10K : ITargetMatchFrequencyProvider
    {
        private readonly IChannelConfiguration _channelConfiguration;

        private IReadOnlyList<int> _cachedAllRmsFrequencies;
        private readonly Dictionary<int, List<int>> _cachedFrequenciesPerChannel = new Dictionary<int, List<int>>();

        public TargetMatchFrequencyProvider10K(IChannelConfiguration channelConfiguration)
        {
            _channelConfiguration = channelConfiguration.ThrowIfNull(nameof(channelConfiguration));
        }

        public IReadOnlyList<int> RmsFrequenciesWithinProductChannel(int channelIndex)
        {
            if (!_cachedFrequenciesPerChannel.ContainsKey(channelIndex))
            {
                // An index outside AllRmsFrequencies throws from the list indexer before anything
                // is added to the cache.
                _cachedFrequenciesPerChannel.Add(channelIndex, new List<int> { AllRmsFrequencies[channelIndex] });
            }

            return _cachedFrequenciesPerChannel[channelIndex];
        }

        public IReadOnlyList<int> AllRmsFrequencies => ThreadSafe.LazyInit(ref _cachedAllRmsFrequencies, GetRmsFrequencies);

        private List<int> GetRmsFrequencies()
        {
            var result = _channelConfiguration.MecoProductChannels.Select(c => c.ModelCenterFrequency).Take(_channelConfiguration.MecoProductChannels.Count - 1).AsList();

            // With four product channels, entries 0 to 2 come from product channels and entry 3
            // comes from a firmware channel of the last product channel.
            var channelIndex = _channelConfiguration.MecoProductChannels[_channelConfiguration.MecoProductChannels.Count-1].FirmwareChannelIndexes.First();
            result.Add(_channelConfiguration.MecoFirmwareChannels[channelIndex].ModelCenterFrequency);

            return result.AsList();
        }
    }
}
