using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The filter bank the four segment constants describe: the 24 channels centred on
    /// <see cref="SpectrumDefinition.Broadband24"/>, each taking the 100 Hz input bins of
    /// <see cref="SpectrumDefinition.Broadband100"/> that lie nearer to its centre than to any other.
    /// Weights are in Q8, so 256 stands for one.
    /// </summary>
    internal static class FourSegmentChannelLayout
    {
        public const double Unity = 256.0;

        public static int ChannelCount => SpectrumDefinition.Broadband24.Count;

        public static int BinCount => SpectrumDefinition.Broadband100.Count;

        /// <summary>
        /// The channel whose centre is nearest to the bin's frequency; on a tie the lower channel.
        /// </summary>
        public static int ChannelOfBin(int bin)
        {
            var frequency = SpectrumDefinition.Broadband100[bin];
            var centres = SpectrumDefinition.Broadband24.Frequencies.ToArray();
            var channel = 0;
            for (var c = 1; c < centres.Length; c++)
            {
                if (Math.Abs(centres[c] - frequency) < Math.Abs(centres[channel] - frequency))
                {
                    channel = c;
                }
            }
            return channel;
        }

        /// <summary>
        /// Row of a channel over the 100 input bins: weight where the bin belongs to the channel,
        /// zero elsewhere.
        /// </summary>
        public static double[] ChannelRow(int channel, double weight)
        {
            return Enumerable.Range(0, BinCount).Select(bin => ChannelOfBin(bin) == channel ? weight : 0.0).ToArray();
        }

        /// <summary>
        /// Row of a channel over the 24 channel centres: weight on the diagonal.
        /// </summary>
        public static double[] DiagonalRow(int channel, double weight)
        {
            return Enumerable.Range(0, ChannelCount).Select(c => c == channel ? weight : 0.0).ToArray();
        }
    }
}
