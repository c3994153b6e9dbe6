/*
 * Reads the control parcel log asynchronously and returns a parsed record, given the parcel count
 * reported by the aid and the expected update identifier.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog
{
    public interface IReadAndParseDfuControlPackageLogFile
    {
        Task<AfsControlParcelLogRecord> ReadBlockCopyDiffAndBookmarkControlParcelsAsync(int controlParcelCountReportedByAid, uint expectedDfuId);
    }
}
