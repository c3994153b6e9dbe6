/*
 * Command contract that writes data into a device file at byteOffset, picked by id, type and the
 * flag named readActivePartition; the task yields an INullResponse instead of a payload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteV1 instead.")]
    public interface IAfsWriteCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<INullResponse> WriteFileAsync(int fileId, FileType fileType, bool readActivePartition, int byteOffset, IEnumerable<byte> data);
    }
}
