/*
 * Contract for recovering a package's earlier transfer history, with the package id coming from
 * IHasPackageId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
    public interface IPackageTransferHistoryReader : IHasPackageId
    {
        /// <summary>
        /// Reads controlParcelCountInLogFile entries from the control parcel log and returns the
        /// resulting state, alongside the differential DFU assets.
        /// </summary>
        Task<ControlParcelLogFileState> ReadPackageTransferHistoryFromControlParcelLogFileAsync(int controlParcelCountInLogFile, IReadOnlyCollection<DifferentialDfuNvmBlock> differentialDfuApplicationAssets);
    }
}
