/*
 * Sends the application package to the device through the firmware update service, with
 * differential DFU allowed by default. A failure gets one retry, which starts the transfer over
 * with differential DFU off and incremental fallback on. The retry happens in two cases: the agent
 * reports an NVM data validation error on the package transfer request while both differential and
 * retry flags are set, or a bad bitstream exception demands the retry. Any other failure, or a
 * failure of the retry itself, propagates to the caller.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDFUTransferApplicationPackages : TaskDFUBase
    {
        private readonly IDeviceFirmwareUpdateService _firmwareUpdateService;
        /// <summary>
        /// Passed straight to the first transfer attempt; the retry always passes true instead.
        /// </summary>
        private readonly bool _resetApplicationPackageTransfer;
        private readonly bool _allowDifferentialDfu;
        /// <summary>
        /// Off by default, so an NVM validation error is rethrown unless the caller opts in.
        /// </summary>
        private readonly bool _allowRetryingIfNvmDataValidationFails;

        public TaskDFUTransferApplicationPackages(Side side,
            IDeviceFirmwareUpdateService firmwareUpdateService,
            bool resetApplicationPackageTransfer,
            IBasicLog logger,
            bool allowDifferentialDfu = true,
            bool allowRetryingIfNvmDataValidationFails = false)
            : base(side, logger)
        {
            _firmwareUpdateService = firmwareUpdateService.ThrowIfNull(nameof(firmwareUpdateService));
            _resetApplicationPackageTransfer = resetApplicationPackageTransfer;
            _allowDifferentialDfu = allowDifferentialDfu;
            _allowRetryingIfNvmDataValidationFails = allowRetryingIfNvmDataValidationFails;
        }

        /// <summary>
        /// This task always reports the same stage, whatever point the transfer has reached.
        /// </summary>
        protected override DfuProgress DfuProgress => DfuProgress.TransferApplicationPackage;

        protected override async Task ExecuteDFUTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var parcelizationConfiguration = new PackageParcelizationConfiguration
            {
                AllowDifferentialDfuIfAvailable = this._allowDifferentialDfu
            };

            try
            {
                await _firmwareUpdateService.TransferApplicationPackageAsync(
                    cancellationToken,
                    this._resetApplicationPackageTransfer,
                    packageTransferSettings: parcelizationConfiguration).ConfigureAwait(false);
            }
            catch(PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation.DfuAgentRequestedOperationFailedException dfuAgentRequestedOperationFailedException)
            {
                // All four conditions must hold. With differential DFU already disabled, a retry
                // would send the same package again, so the error is rethrown instead.
                if (dfuAgentRequestedOperationFailedException.RequestedOperation
                    == PRINOZO.FCP.Protocols.Piccolo.Generated.DfuRequestsV1.TransferApplicationPackageV1
                    && dfuAgentRequestedOperationFailedException.ErrorCode == PRINOZO.FCP.Protocols.Piccolo.Generated.DfuErrors.NvmDataValidationError
                    && this._allowDifferentialDfu
                    && this._allowRetryingIfNvmDataValidationFails)
                {
                    await TransferApplicationPackgesOnceWithDifferentialDfuDisabled(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    throw;
                }
            }
            catch (PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.BadBitstreamException ex)
            {
                // This path ignores both constructor flags; the exception alone decides whether to
                // retry.
                if (ex.MustRetryWithDifferentialDfuDisabled)
                {
                    await TransferApplicationPackgesOnceWithDifferentialDfuDisabled(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    throw;
                }
            }
        }

        private async Task TransferApplicationPackgesOnceWithDifferentialDfuDisabled(CancellationToken cancellationToken)
        {
            this.LogInfoMessage("Starting the application package transfer over with differential DFU disabled due to a differential DFU bug.");

            var parcelizationConfiguration = new PackageParcelizationConfiguration
            {
                AllowDifferentialDfuIfAvailable = false,
                EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug = true
            };

            // Passing true for the reset argument restarts the transfer rather than resuming the
            // failed differential one. Exceptions from this retry are not caught.
            await _firmwareUpdateService.TransferApplicationPackageAsync(
                cancellationToken,
                true,
                packageTransferSettings: parcelizationConfiguration).ConfigureAwait(false);
        }
    }
}
