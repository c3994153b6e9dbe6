using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// Defines an interface to report firmware update transfer progress.
    /// </summary>
    public interface IDeviceFirmwareUpdateProgressReporter : IHasDeviceFirmwareUpdateImageTransferOperation, IDisposable
    {
        /// <summary>
        /// Reports upload progress of a firmware update to the device.
        /// </summary>
        /// <param name="currentState">The state of the DFU transfer.</param>
        /// <param name="agentErrorCode">Any error message produced during the transfer.</param>
        /// <param name="requestInProgress">True if a firmware update data export is active in parallel.</param>
        /// <param name="completedDataParcels">The completed number of data parcels written to the device.</param>
        /// <param name="totalPackageDataParcels">The total number of data parcels written to the device.</param>
        /// <param name="completedScriptParcels">The completed number of script parcels written to the device.</param>
        /// <param name="totalScriptParcels">The total number of script parcels written to the device.</param>
        /// <returns>A Task that can be awaited.</returns>
        Task ReportFirmwareUpdateProgressChangedAsync(DfuStatesV1 currentState, DfuErrors agentErrorCode, bool requestInProgress,
                                                 int? completedDataParcels = null, int? totalPackageDataParcels = null,
                                                 int? completedScriptParcels = null, int? totalScriptParcels = null);

        /// <summary>
        /// Synchronous overload of <see cref="ReportFirmwareUpdateProgressChangedAsync" />.
        /// </summary>
        void ReportFirmwareUpdateProgressChanged(DfuStatesV1 currentState, DfuErrors agentErrorCode, bool requestInProgress,
                                                 int? completedDataParcels = null, int? totalPackageDataParcels = null,
                                                 int? completedScriptParcels = null, int? totalScriptParcels = null);
    }
}
