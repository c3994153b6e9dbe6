/*
 * Models frequency channels as read-only records of an index, low and high band edges and two
 * center frequencies, each checked by ThrowIfNegative. The protected constructor adds a list of
 * child channel indexes, which each subclass exposes under its own property name. By those names,
 * group channels point to sub-group indexes, sub-group channels point to product channel indexes,
 * and product channels point to firmware channel indexes, with parallel tinnitus group and
 * sub-group types; nothing here resolves the indexes. RealTimeDataChannel has no children, derives
 * both centers from its band edges and computes a decibel conversion factor on first use.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public class Channel : IChannel
    {
        /// <summary>
        /// Each argument passes through ThrowIfNegative and the value it returns is stored; this
        /// constructor leaves ChildChannelIndexes null.
        /// </summary>
        public Channel(int index, int lowFrequency, int highFrequency, int modelCenterFrequency, int displayCenterFrequency)
        {
            Index = index.ThrowIfNegative(nameof(index));
            LowFrequency = lowFrequency.ThrowIfNegative(nameof(lowFrequency));
            HighFrequency = highFrequency.ThrowIfNegative(nameof(highFrequency));
            ModelCenterFrequency = modelCenterFrequency.ThrowIfNegative(nameof(modelCenterFrequency));
            DisplayCenterFrequency = displayCenterFrequency.ThrowIfNegative(nameof(displayCenterFrequency));
        }

        /// <summary>
        /// Only subclasses can attach child indexes. The list reference is stored as passed, so
        /// later changes to a mutable source list show through.
        /// </summary>
        protected Channel(int index, int lowFrequency, int highFrequency, int modelCenterFrequency, int displayCenterFrequency, IReadOnlyList<int> childChannelIndexes)
            : this(index, lowFrequency, highFrequency, modelCenterFrequency, displayCenterFrequency)
        {
            ChildChannelIndexes = childChannelIndexes;
        }

        public int Index { get; }

        public int LowFrequency { get; }

        public int HighFrequency { get; }

        public int ModelCenterFrequency { get; }

        public int DisplayCenterFrequency { get; }

        protected IReadOnlyList<int> ChildChannelIndexes { get; }
    }

    public class FineTuningGroupChannel : Channel, IFineTuningGroupChannel
    {
        public FineTuningGroupChannel(int index, int lowFrequency, int highFrequency,
            int modelCenterFrequency, int displayCenterFrequency,
            IReadOnlyList<int> subGroupChannelIndexes)
            : base(index, lowFrequency, highFrequency, modelCenterFrequency, displayCenterFrequency, subGroupChannelIndexes)
        {
        }

        public IReadOnlyList<int> SubGroupChannelIndexes => ChildChannelIndexes;
    }

    public class FineTuningSubGroupChannel : Channel, IFineTuningSubGroupChannel
    {
        public FineTuningSubGroupChannel(int index, int lowFrequency, int highFrequency,
            int modelCenterFrequency, int displayCenterFrequency,
            IReadOnlyList<int> productChannelIndexes) 
            : base(index, lowFrequency, highFrequency, modelCenterFrequency, displayCenterFrequency, productChannelIndexes)
        {
        }

        public IReadOnlyList<int> ProductChannelIndexes => ChildChannelIndexes;
    }

    public class TinnitusFineTuningGroupChannel : Channel, ITinnitusFineTuningGroupChannel
    {
        public TinnitusFineTuningGroupChannel(int index, int lowFrequency, int highFrequency,
            int modelCenterFrequency, int displayCenterFrequency,
            IReadOnlyList<int> subGroupChannelIndexes) 
            : base(index, lowFrequency, highFrequency, modelCenterFrequency, displayCenterFrequency, subGroupChannelIndexes)
        {
        }

        public IReadOnlyList<int> TinnitusSubGroupChannelIndexes => ChildChannelIndexes;
    }

    public class TinnitusFineTuningSubGroupChannel : Channel, ITinnitusFineTuningSubGroupChannel
    {
        public TinnitusFineTuningSubGroupChannel(int index, int lowFrequency, int highFrequency,
            int modelCenterFrequency, int displayCenterFrequency,
            IReadOnlyList<int> productChannelIndexes) 
            : base(index, lowFrequency, highFrequency, modelCenterFrequency, displayCenterFrequency, productChannelIndexes)
        {
        }

        public IReadOnlyList<int> TinnitusProductChannelIndexes => ChildChannelIndexes;
    }

    public class ProductChannel : Channel, IProductChannel
    {
        public ProductChannel(int index, int lowFrequency, int highFrequency,
            int modelCenterFrequency, int displayCenterFrequency,
            IReadOnlyList<int> firmwareChannelIndexes) 
            : base(index, lowFrequency, highFrequency, modelCenterFrequency, displayCenterFrequency, firmwareChannelIndexes)
        {
        }

        public IReadOnlyList<int> FirmwareChannelIndexes => ChildChannelIndexes;
    }

    public class RealTimeDataChannel : Channel, IRealTimeDataChannel
    {
        /// <summary>
        /// Both center frequencies are the integer mean of the band edges, truncated: 900 and 1100
        /// give 1000, while 1 and 2 give 1.
        /// </summary>
        public RealTimeDataChannel(int index, int lowFrequency, int highFrequency,
            bool ignoredDuringFrequencyLowering)
            : base(index, lowFrequency, highFrequency, (lowFrequency + highFrequency) / 2, (lowFrequency + highFrequency) / 2)
        {
            IgnoredDuringFrequencyLowering = ignoredDuringFrequencyLowering;
        }

        public bool IgnoredDuringFrequencyLowering { get; }

        public double ThirdOctaveConversionFactor
        {
            get
            {
                // The factor is computed on first read and cached in the nullable field, since the
                // channel's frequencies cannot change after construction.
                if (!_thirdOctaveConversionFactor.HasValue)
                {
                    // 2^(1/6) minus 2^(-1/6), about 0.2316, is the width of a third-octave band as
                    // a fraction of its center frequency.
                    var twoThirdsOctave = System.Math.Pow(2.0, 1.0 / 6.0) - System.Math.Pow(2.0, -1.0 / 6.0);
                    // This is the decibel ratio of a third-octave bandwidth at the center to this
                    // channel's bandwidth: for 900 to 1100 with center 1000 it is
                    // 10*log10(231.6/200), about 0.64 dB. Equal edges make the difference zero, so
                    // the result is positive infinity.
                    _thirdOctaveConversionFactor = 10 * System.Math.Log10(twoThirdsOctave * ModelCenterFrequency) -
                                                   10 * System.Math.Log10(HighFrequency - LowFrequency);
                }

                return _thirdOctaveConversionFactor.Value;
            }
        }

        private double? _thirdOctaveConversionFactor;
    }
}
