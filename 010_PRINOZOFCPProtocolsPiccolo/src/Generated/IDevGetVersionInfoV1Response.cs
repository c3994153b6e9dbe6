/*
 * Exposes a ushort chip id, the application type, the encrypted and QSpy flags, plus the raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetVersionInfoV1Response
    {
        ushort ChipId { get; }
        ApplicationTypes ApplicationType { get; }
        bool Encrypted { get; }
        bool QSpy { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
