/*
 * The NFMI radio information response: sync delta, carrier frequency offset, transmit power and
 * two tuning values, each an unsigned 16-bit number.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetRadioInfoV1Response
    {
        ushort SyncDelta { get; }
        ushort CarrierFrequencyOffset { get; }
        ushort TransmitPower { get; }
        ushort CTuning { get; }
        ushort RTuning { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
