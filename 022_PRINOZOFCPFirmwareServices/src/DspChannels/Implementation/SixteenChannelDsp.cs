/*
 * Defines a sixteen-channel band layout exposed through one shared Common instance created by
 * LazyInit. Channel 0 covers 0 up to 250, channels 1 to 14 are 500 wide each, and channel 15 runs
 * to uint.MaxValue.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DspChannels.Implementation
{
    public class SixteenChannelDsp : IDspChannelDefinition
    {
        private static SixteenChannelDsp _common;
        public static IDspChannelDefinition Common
        {
            get => PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _common);
        }

        /// <summary>
        /// Bands are contiguous, so each boundary belongs to the upper channel: 1250 maps to
        /// channel 3 and 1249 to channel 2.
        /// </summary>
        private readonly DspChannelCollection _channels = new DspChannelCollection(new List<DspChannel>
        {
            new DspChannel(0, 0u, 250u),
            new DspChannel(1, 250u, 750u),
            new DspChannel(2, 750u, 1250u),
            new DspChannel(3, 1250u, 1750u),
            new DspChannel(4, 1750u, 2250u),
            new DspChannel(5, 2250u, 2750u),
            new DspChannel(6, 2750u, 3250u),
            new DspChannel(7, 3250u, 3750u),
            new DspChannel(8, 3750u, 4250u),
            new DspChannel(9, 4250u, 4750u),
            new DspChannel(10, 4750u, 5250u),
            new DspChannel(11, 5250u, 5750u),
            new DspChannel(12, 5750u, 6250u),
            new DspChannel(13, 6250u, 6750u),
            new DspChannel(14, 6750u, 7250u),
            new DspChannel(15, 7250u, uint.MaxValue),
        });
        public DspChannelCollection DspChannelSet => _channels;
    }
}
