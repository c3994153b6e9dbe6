/*
 * The NFMI status response, with six flags including ready, in-network, bootloader and
 * held-in-reset states; the status-changed notification declares identical members.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetStatusV1Response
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
