/*
 * The payload of an NFMI status-changed notification: six status flags that match the get-status
 * response member for member, plus GetBytes for the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiStatusChangedV1Notification
    {
        bool Ready { get; }
        bool PacketDetectMode { get; }
        bool InNetwork { get; }
        bool StreamTestMode { get; }
        bool BootloaderMode { get; }
        bool HeldInReset { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
