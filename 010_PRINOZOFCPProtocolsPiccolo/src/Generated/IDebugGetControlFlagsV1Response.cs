/*
 * Exposes the inhibit and force flag bytes that were read back, plus the raw response bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetControlFlagsV1Response
    {
        byte Inhibit { get; }
        byte Force { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
