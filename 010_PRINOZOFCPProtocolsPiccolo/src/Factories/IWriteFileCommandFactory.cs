/*
 * Builds a command that writes a read-only list of bytes starting at byteOffset and returns no
 * payload. It takes no file id argument.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteFileV1 instead.")]
    public interface IWriteFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int byteOffset, IReadOnlyList<byte> data);
    }
}
