/*
 * Builds an open-file command from a file id, a FileType and a FileAccessMode. In that mode,
 * NoAccess and Invalid share the value zero.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.OpenFileV1 instead.")]
    public interface IOpenFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int fileId, FileType fileType, FileAccessMode accessMode);
    }
}
