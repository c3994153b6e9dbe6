/*
 * Gathers a product's channel layouts as read-only lists: product, firmware, tinnitus and
 * verification channels, and fine-tuning group and sub-group channels for normal and music
 * programs. Groups point to their sub-groups by index lists, sub-groups point to product channels,
 * and product channels point to firmware channel indexes. Quick-fit channels are keyed by band
 * type, and the two firmware channel counts are plain integers.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IChannelConfiguration
    {
        IReadOnlyList<IProductChannel> MecoProductChannels { get; }

        IReadOnlyList<IChannel> MecoFirmwareChannels { get; }

        IReadOnlyList<IProductChannel> TinnitusProductChannels { get; }

        IReadOnlyList<IProductChannel> VerifyComfortProductChannels { get; }

        IReadOnlyList<IFineTuningSubGroupChannel> FineTuningSubGroupChannels { get; }

        IReadOnlyList<IFineTuningGroupChannel> FineTuningChannels { get; }

        IReadOnlyList<IFineTuningSubGroupChannel> MusicFineTuningSubGroupChannels { get; }

        IReadOnlyList<IFineTuningGroupChannel> MusicFineTuningChannels { get; }

        IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>> QuickFitChannels { get; }

        IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>> MusicQuickFitChannels { get; }

        int MecoFirmwareChannelCount { get; }

        int TinnitusFirmwareChannelCount { get; }

        IReadOnlyList<IRealTimeDataChannel> RealTimeDataChannels { get; }

        IReadOnlyList<ITinnitusFineTuningGroupChannel> TinnitusFineTuningChannels { get; }

        IReadOnlyList<ITinnitusFineTuningSubGroupChannel> TinnitusFineTuningSubGroupChannels { get; }
    }
}
