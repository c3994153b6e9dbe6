/*
 * Builds a command that reads length bytes from byteOffset and returns them raw. It takes no file
 * id argument.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadFileV1 instead.")]
    public interface IReadFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<byte[]> CreateCommand(int byteOffset, int length);
    }
}
