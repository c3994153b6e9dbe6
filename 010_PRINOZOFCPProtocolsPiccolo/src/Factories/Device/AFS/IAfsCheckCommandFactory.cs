/*
 * Builds a command that returns a ushort for a byte range of a file. The file is picked by id and
 * FileType, and a flag selects the active partition.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckV1 instead.")]
    public interface IAfsCheckCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<ushort> CreateCommand(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount);
    }
}
