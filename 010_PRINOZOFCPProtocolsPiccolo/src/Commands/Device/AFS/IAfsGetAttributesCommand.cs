/*
 * Command contract that reads one device file's attributes, picked by id and type, with
 * readActivePartition choosing whether the active partition is read.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetAttributesV1 instead.")]
    public interface IAfsGetAttributesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DeviceFileAttributes> GetFileAttributesAsync(int fileId, FileType fileType, bool readActivePartition);
    }
}
