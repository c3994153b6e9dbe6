/*
 * Defines a twenty-four-channel band layout exposed through one shared Common instance created by
 * LazyInit. Boundaries are rounded to whole numbers: channels 0 to 16 are 312 or 313 wide up to
 * 5313, channels 17 to 22 are 625 wide, and channel 23 is 624 wide.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DspChannels.Implementation
{
    public class TwentyFourChannelDsp : IDspChannelDefinition
    {
        private static TwentyFourChannelDsp _common;
        public static IDspChannelDefinition Common
        {
            get => PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _common);
        }

        /// <summary>
        /// Unlike the eight- and sixteen-channel sets, the last band stops at 9687 instead of
        /// uint.MaxValue. MaximumFrequency therefore reports 9687, and ChannelIndexForFrequency
        /// throws for 9687 or above; for example, 9686 maps to channel 23.
        /// </summary>
        private readonly DspChannelCollection _channels = new DspChannelCollection(new List<DspChannel>
        {
            new DspChannel(0, 0u, 313u),
            new DspChannel(1, 313u, 625u),
            new DspChannel(2, 625u, 938u),
            new DspChannel(3, 938u, 1250u),
            new DspChannel(4, 1250u, 1563u),
            new DspChannel(5, 1563u, 1875u),
            new DspChannel(6, 1875u, 2188u),
            new DspChannel(7, 2188u, 2500u),
            new DspChannel(8, 2500u, 2813u),
            new DspChannel(9, 2813u, 3125u),
            new DspChannel(10, 3125u, 3438u),
            new DspChannel(11, 3438u, 3750u),
            new DspChannel(12, 3750u, 4063u),
            new DspChannel(13, 4063u, 4375u),
            new DspChannel(14, 4375u, 4688u),
            new DspChannel(15, 4688u, 5000u),
            new DspChannel(16, 5000u, 5313u),
            new DspChannel(17, 5313u, 5938u),
            new DspChannel(18, 5938u, 6563u),
            new DspChannel(19, 6563u, 7188u),
            new DspChannel(20, 7188u, 7813u),
            new DspChannel(21, 7813u, 8438u),
            new DspChannel(22, 8438u, 9063u),
            new DspChannel(23, 9063u, 9687u),
        });
        public DspChannelCollection DspChannelSet => _channels;
    }
}
