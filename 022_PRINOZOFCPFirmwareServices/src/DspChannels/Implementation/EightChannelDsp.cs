/*
 * Defines an eight-channel band layout exposed through one shared Common instance created by
 * LazyInit. Channel 0 covers 0 up to 250, channel 1 is 500 wide, channels 2 to 6 are 1000 wide
 * each, and channel 7 runs to uint.MaxValue.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DspChannels.Implementation
{
    public class EightChannelDsp : IDspChannelDefinition
    {
        private static EightChannelDsp _common = null;
        public static IDspChannelDefinition Common
        {
            get => PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _common);
        }

        private readonly DspChannelCollection _channels = new DspChannelCollection(new List<DspChannel>
        {
            new DspChannel(0, 0u, 250u),
            new DspChannel(1, 250u, 750u),
            new DspChannel(2, 750u, 1750u),
            new DspChannel(3, 1750u, 2750u),
            new DspChannel(4, 2750u, 3750u),
            new DspChannel(5, 3750u, 4750u),
            new DspChannel(6, 4750u, 5750u),
            new DspChannel(7, 5750u, uint.MaxValue),
        });
        public DspChannelCollection DspChannelSet => _channels;
    }
}
