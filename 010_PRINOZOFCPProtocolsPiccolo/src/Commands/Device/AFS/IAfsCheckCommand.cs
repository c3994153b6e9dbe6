/*
 * Command contract that returns a 16-bit checksum over byteCount bytes from byteOffset in one
 * device file, picked by id, type and partition flag.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckV1 instead.")]
    public interface IAfsCheckCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ushort> ReadChecksumAsync(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount);
    }
}
