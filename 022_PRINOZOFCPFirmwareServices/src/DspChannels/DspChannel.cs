/*
 * Holds DSP channels, each an index with a frequency band that includes its minimum and excludes
 * its maximum, and maps a frequency to the index of the band that contains it. The collection keys
 * channels by index in ascending order, so lookups and enumeration run from channel 0 upward
 * whatever order the channels were supplied in.
 */
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DspChannels
{
    public class DspChannel
    {
        public readonly byte ChannelIndex;
        public readonly uint MinimumFrequency;
        public readonly uint MaximumFrequency;

        public DspChannel(byte channelIndex, uint min, uint max)
        {
            ChannelIndex = channelIndex;
            MinimumFrequency = min;
            MaximumFrequency = max;
        }
    }

    public class DspChannelCollection : System.Collections.Generic.IEnumerable<DspChannel>
    {
        private readonly System.Collections.Generic.SortedList<byte, DspChannel> channels;

        public DspChannelCollection(System.Collections.Generic.IEnumerable<DspChannel> channels)
        {
            // ToDictionary throws ArgumentException if two channels share an index; the sorted
            // list then orders them by index.
            this.channels = new System.Collections.Generic.SortedList<byte, DspChannel>(channels.ToDictionary(c => c.ChannelIndex));
        }

        /// <summary>
        /// Gets the corresponding channelIndex for a frequency boundary.
        /// </summary>
        public byte ChannelIndexForFrequency(uint frequency)
        {
            // Picks the lowest-index channel with MinimumFrequency <= frequency <
            // MaximumFrequency, so a shared boundary goes to the upper band: in the eight-channel
            // set 750 maps to channel 2, not 1. First throws InvalidOperationException when no
            // band matches, including on an empty collection.
            return channels.Values.Where(chan => (chan.MinimumFrequency <= frequency) && (chan.MaximumFrequency > frequency))
                                  .Select(chan => chan.ChannelIndex)
                                  .First();
        }

        /// <summary>Returns minimum frequency in DSP channel set.</summary>
        public uint MinimumFrequency
        {
            get
            {
                // An empty set reports 0 here rather than letting Min throw; MaximumFrequency does
                // the same.
                if (!channels.Any())
                {
                    return 0;
                }
                return channels.Values.Min(chan => chan.MinimumFrequency);
            }
        }

        /// <summary>Returns maximum frequency in DSP channel set.</summary>
        public uint MaximumFrequency
        {
            get
            {
                if (!channels.Any())
                {
                    return 0;
                }
                return channels.Values.Max(chan => chan.MaximumFrequency);
            }
        }

        /// <summary>
        /// Returns number of DSP channels in set.
        /// </summary>
        public int Count => channels.Count;

        public System.Collections.Generic.IEnumerator<DspChannel> GetEnumerator()
        {
            return channels.Select(kvp => kvp.Value).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return channels.Select(kvp => kvp.Value).GetEnumerator();
        }

    }
}
