/*
 * Emergency-management control-flag response with an inhibit byte, a force byte and the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmGetControlFlagsV1Response
    {
        byte Inhibit { get; }
        byte Force { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
