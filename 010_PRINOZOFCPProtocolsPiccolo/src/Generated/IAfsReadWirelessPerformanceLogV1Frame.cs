/*
 * Declares the fields that every wireless performance record carries for one time bin. These are
 * connection counts and percentages, disconnects, packet error rates, GFP key and event state,
 * heap and stack minimums, bonding state and the BLE task id. The periodic and startup layouts
 * extend it. The data-provider attributes give each field a name for the generated provider.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "WirelessPerformanceFrame", Description = "Wireless performance log record.")]
    public interface IAfsReadWirelessPerformanceLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(DateTime), Description = "The start of the time bin relative to the Ezairo epoch.")]
        System.DateTimeOffset DateTime { get; }
        [GenerateDataProvider(Name = nameof(MaxSimultaneousConnections), Description = "Maximum number of subscribers simultaneously subscribed.")]
        byte MaxSimultaneousConnections { get; }
        [GenerateDataProvider(Name = nameof(BondsUpdated), Description = "A bond has been updated to accept broadcast (and also non-broadcast) packets.")]
        bool BondsUpdated { get; }
        [GenerateDataProvider(Name = nameof(BondedDevicesBitmask), Description = "Bitmask of the HA Devices that exist as bonded devices.", Type = typeof(int))]
        IReadOnlyList<byte> BondedDevicesBitmask { get; }
        [GenerateDataProvider(Name = nameof(PercentConnectionTimePhone), Description = "Percentage of bin time connected to a hearing aid phone client.")]
        byte PercentConnectionTimePhone { get; }
        [GenerateDataProvider(Name = nameof(PercentConnectionTimeMobileApp), Description = "Percentage of bin time connected to a hearing aid mobile app.")]
        byte PercentConnectionTimeMobileApp { get; }
        [GenerateDataProvider(Name = nameof(PercentConnectionTimeOtherHa), Description = "Percentage of bin time connected to a hearing aid.")]
        byte PercentConnectionTimeOtherHa { get; }
        [GenerateDataProvider(Name = nameof(NumDisconnects), Description = "Number of times the devices was disconnected during the time bin.")]
        byte NumDisconnects { get; }
        [GenerateDataProvider(Name = nameof(PacketErrorRateMaximum), Description = "Maximum packet error rate (as a percentage) of the radio channels in use.")]
        byte PacketErrorRateMaximum { get; }
        [GenerateDataProvider(Name = nameof(PacketErrorRateAverage), Description = "Average packet error rate (as a percentage) of the radio channels in use.")]
        byte PacketErrorRateAverage { get; }
        /// <summary>
        /// Being a byte, the write count holds at most 255.
        /// </summary>
        [GenerateDataProvider(Name = nameof(GfpKeyWriteCount), Description = "The number of times the GFP account key was written.")]
        byte GfpKeyWriteCount { get; }
        /// <summary>
        /// This bool only tells whether the key is zero; it does not expose the key itself.
        /// </summary>
        [GenerateDataProvider(Name = nameof(GfpAccountKeyIsNonZero), Description = "The current value of the GFP account key is non zero.")]
        bool GfpAccountKeyIsNonZero { get; }
        [GenerateDataProvider(Name = nameof(GfpEventMask), Description = "The current value of the GFP event mask.")]
        byte GfpEventMask { get; }
        [GenerateDataProvider(Name = nameof(MinimumFreeHeap), Description = "The minimum free heap since the last restart.", Type = typeof(int))]
        IReadOnlyList<byte> MinimumFreeHeap { get; }
        [GenerateDataProvider(Name = nameof(MinimumUnusedStack), Description = "The minimum unused stack since the last restart.", Type = typeof(int))]
        IReadOnlyList<byte> MinimumUnusedStack { get; }
        /// <summary>
        /// Like GetBytes, TaskId has no data-provider attribute.
        /// </summary>
        BleTaskIds TaskId { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
