/*
 * Represents a decoded ReadBleBondKeysV1 reply: GattHash, GattHashCounter and HeaderCrc as byte
 * lists alongside the list of bond-key frames, with a ToString overload that takes an
 * includeFrames flag and GetBytes for the raw bytes.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBondKeysV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBondKeysV1BleBondKeysV1Response
    {
        IReadOnlyList<byte> GattHash { get; }
        IReadOnlyList<byte> GattHashCounter { get; }
        IReadOnlyList<byte> HeaderCrc { get; }
        IReadOnlyList<IAfsReadBleBondKeysV1BleBondKeysV1Frame> BleBondKeysV1Frame { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
