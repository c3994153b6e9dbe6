/*
 * An RSSI test result carrying chain and idle RSSI as unsigned 32-bit values, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetRssiTestResultsV1Response
    {
        uint ChainRssi { get; }
        uint IdleRssi { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
