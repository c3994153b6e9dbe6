using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Represents methods that extend <see cref="IChannelConfiguration"/> implementations.
/// </summary>
public static class ChannelConfigurationExtensions
{
    /// <summary>
    /// Gets the bandwidth of the product's MECO channels in Hertz.
    /// </summary>
    /// <param name="channelConfiguration">
    /// The <see cref="IChannelConfiguration"/> to calculate the bandwidth for.
    /// </param>
    /// <returns>The bandwidth in Hertz.</returns>
    public static int GetProductBandwidthInHz(this IChannelConfiguration channelConfiguration)
    {
        // The argument is checked before its channels are read, so a null configuration fails with
        // a named argument instead of a null dereference.
        channelConfiguration.ThrowIfNull(nameof(channelConfiguration));

        return GetBandwidthInHzOfChannels(channelConfiguration.MecoProductChannels);
    }

    /// <summary>
    /// Gets the bandwidth of the firmware's MECO channels in Hertz.
    /// </summary>
    /// <param name="channelConfiguration">
    /// The <see cref="IChannelConfiguration"/> to calculate the bandwidth for.
    /// </param>
    /// <returns>The bandwidth in Hertz.</returns>
    public static int GetFirmwareBandwidthInHz(this IChannelConfiguration channelConfiguration)
    {
        channelConfiguration.ThrowIfNull(nameof(channelConfiguration));

        return GetBandwidthInHzOfChannels(channelConfiguration.MecoFirmwareChannels);
    }

    private static int GetBandwidthInHzOfChannels(IReadOnlyList<IChannel> channelCollection)
    {
        // An empty channel list gives a bandwidth of 0. Otherwise only the channel with the
        // highest upper edge counts.
        int maxHighFrequency = channelCollection.Count == 0 ? 0 :
            channelCollection.MaxObject(c => c.HighFrequency).HighFrequency;
        double maxHighFrequencyKhz = maxHighFrequency / 1000d;
        // The value is rounded to whole kilohertz with banker's rounding. For example, 7937 Hz
        // becomes 7.937 kHz, then 8000 Hz, and 8500 Hz becomes 8000 Hz.
        double maxHighFrequencyHz = Math.Round(maxHighFrequencyKhz) * 1000d;

        return Convert.ToInt32(maxHighFrequencyHz);
    }
}
