/*
 * Command contract that reads numberOfRecords log records starting at recordIndex from the file
 * picked by id and type, returned together as one AfsLogRecords value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadLogV1 instead.")]
    public interface IAfsReadLogCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<AfsLogRecords> ReadLogAsync(int fileId, FileType fileType, int recordIndex, int numberOfRecords);
    }
}
