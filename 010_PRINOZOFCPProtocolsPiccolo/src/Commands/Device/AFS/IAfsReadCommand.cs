/*
 * Command contract that reads byteCount bytes from byteOffset of a device file, picked by id, type
 * and partition flag, and returns them as a read-only list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadV1 instead.")]
    public interface IAfsReadCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<IReadOnlyList<byte>> ReadFileAsync(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount);
    }
}
