/*
 * Builds a command that returns a ushort for a byte range given only by offset and length. No file
 * id or type is passed.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckFileV1 instead.")]
    public interface ICheckFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<ushort> CreateCommand(int byteOffset, int length);
    }
}
