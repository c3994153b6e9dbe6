/*
 * Handles the application (image) package stage of a device firmware update, on top of the shared
 * PackageWriter logic. Before a transfer it reads the agent state and the sequence number the
 * device reports. From these it decides whether the agent must be reset, whether the image is
 * already done, and which parcelizer and resume point to use. It drops differential DFU after a
 * bad-bitstream error on vulnerable source firmware, or when the parcelizer factory demands it.
 * After the transfer it requests image validation and then moves the agent into the parameter
 * script package download state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    internal class ApplicationPackageWriter : PackageWriter
    {
        public ApplicationPackageWriter(IDeviceFirmwareUpdateImageParcelizerFactory deviceFirmwareUpdateImageParcelizerFactory,
                                        IDfuPackageAgentStatusReaderEventDecoder getPackageAndAgentStatus,
                                        IDeviceFirmwareUpdateRequestOperationAgent requestOperationRunner,
                                        IDeviceFirmwareUpdateProgressReporter updateProgressReporter,
                                        IParcelStreamWriter parcelStreamWriter,
                                        ICategorizedLogger logger,
                                        bool isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug,
                                        PRINOZO.Common.ComponentFramework.Utils.IDelayService delayService = null)
            : base(deviceFirmwareUpdateImageParcelizerFactory, getPackageAndAgentStatus, requestOperationRunner, updateProgressReporter,
                   parcelStreamWriter, logger, delayService,
                   isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug: isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug)
        {
        }

        /// <summary>
        /// Refreshes the agent state from the device first, so the checks below see current values.
        /// The range tests rely on the numeric order of DfuStatesV1: any state from
        /// ValidatingImagePackage to ImagePackageValidated, or from DownloadingScriptPackage to
        /// ScriptPackageValidated, counts as a finished image transfer.
        /// </summary>
        public override async Task<bool> ReadIsPackageTransferCompleteAsync()
        {
            await ReadCurrentAgentStateFromDeviceAsync()
                .ConfigureAwait(false);

            // A state that needs a reset is reported as not complete, even if it also falls in one
            // of the ranges below.
            if (IsAgentStateResetRequiredForUpdatePackage())
                return false;

            if (AgentStatus.State >= DfuStatesV1.ValidatingImagePackage && AgentStatus.State <= DfuStatesV1.ImagePackageValidated
                || AgentStatus.State >= DfuStatesV1.DownloadingScriptPackage && AgentStatus.State <= DfuStatesV1.ScriptPackageValidated)
                return true;

            return false;
        }

        /// <summary>
        /// The steps run in order: stop if the script stage was already reached, validate only
        /// while still downloading the image, then request the script download. From
        /// ValidatingImagePackage or ImagePackageValidated, the validate request is skipped and
        /// only the script download is requested.
        /// </summary>
        protected override async Task PerformPostTransferProcessingAsync(CancellationToken cancellationToken)
        {
            if (AgentStatus.State.IsInParameterScriptPackageTransferStage())
            {
                Logger.Info("The application package has already been validated and is ready for the parameter script package.");
                return;
            }

            if (AgentStatus.State == DfuStatesV1.DownloadingImagePackage)
            {
                Logger.Info("Attempting to validate the Application Package.");
                await RequestOperationRunner.RequestOperationAndWaitForTargetStateTransitionAsync(
                    DfuRequestsV1.ValidateImagePackage,
                    DfuStatesV1.ImagePackageValidated).ConfigureAwait(false);
            }

            await RequestOperationRunner.RequestOperationAndWaitForTargetStateTransitionAsync(
                    DfuRequestsV1.DownloadScriptPackage,
                    DfuStatesV1.DownloadingScriptPackage)
                .ConfigureAwait(false);

            Logger.Info($"Application Package validation passed for package ID: {PackageId:X} and transitioned to the the Parameter Script Package download state.");
        }

        /// <summary>
        /// Returns (true, null) when the image is already on the device and no reset is needed.
        /// Otherwise it returns a parcelizer set to the resume point. If the parcelizer cannot be
        /// created, the agent is left reset and an InvalidOperationException tells the caller to
        /// restart the update.
        /// </summary>
        protected override async Task<(bool transferAlreadyComplete, IDeviceFirmwareUpdateImageParcelizer parcelizer)> PrepareForPackageTransferAndReturnParcelizerAsync(CancellationToken cancellationToken, bool restartPackageTransfer = false, PackageParcelizationConfiguration parcelizerSettings = null)
        {
            // A restart requested by the caller counts as a reset, because the reset branch below
            // then runs.
            var wasResetPerformed = restartPackageTransfer;
            var needsReset = IsAgentStateResetRequiredForUpdatePackage() || restartPackageTransfer;

            // If the reported value is at or above int.MaxValue, this cast result is discarded,
            // because the forced reset sets the resume point to 0.
            var nextApplicationPackageSequenceNumber = (int)PackageInformation.SequenceNumber;

            if (PackageInformation.SequenceNumber >= int.MaxValue)
            {
                Logger.Error("The next expected sequence number reported by the device is out of range. The DFU will be reset.");
                needsReset = true;
            }

            if (!needsReset)
            {
                // The early return only applies without a reset; after a reset the agent starts
                // the image again.
                if (AgentStatus.State.IsInParameterScriptPackageTransferStage() || AgentStatus.State == DfuStatesV1.ImagePackageValidated)
                {
                    Logger.Info($"The application package has already been completely transferred for package ID {PackageId}");
                    return (true, null);
                }
            }
            else
            {
                Logger.Info($"The device's DFU Agent needs to be reset to transfer the application package for DFU package ID {PackageId}");

                await ResetAgentStateAsync(cancellationToken).ConfigureAwait(false);

                nextApplicationPackageSequenceNumber = 0;
                wasResetPerformed = true;
            }

            // Null settings count as fallback enabled; only settings that explicitly turn the
            // fallback off keep differential DFU here.
            if (WasBadBitstreamErrorObservedOnLastPackageTransferAttempt)
            {
                if ((parcelizerSettings?.EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug ?? true) && IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug)
                {
                    Logger.Info($"The device's most recent DFU agent error code was {DfuErrors.BadBitstream} and it is in the firmware range which is vulnerable to a differential DFU bug. Differential DFU will be disabled.");

                    parcelizerSettings = new PackageParcelizationConfiguration
                    {
                        AllowDifferentialDfuIfAvailable = false,
                        EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug = true,
                    };
                }
            }

            var(errorCode, ImageParcelizer) = await DeviceFirmwareUpdateImageParcelizerFactory.TryGetImageApplicationPackageParcelizerAsync(PackageInformation, parcelizerSettings: parcelizerSettings).ConfigureAwait(false);

            // The factory can require that differential DFU be dropped, and this path discards all
            // progress. A second attempt is made only when fallback is allowed; otherwise
            // errorCode stays set and the block below throws.
            if (errorCode == PackageParcelizerCreationError.DisableDifferentialDfuAndResetAgent)
            {
                Logger.Warn($"Any existing progress for package ID {PackageId} will be lost, the DFU agent will be reset and differential DFU will be disabled.");

                await ResetAgentStateAsync(cancellationToken).ConfigureAwait(false);

                nextApplicationPackageSequenceNumber = 0;
                wasResetPerformed = true;

                if (parcelizerSettings?.EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug ?? true)
                {
                    parcelizerSettings = new PackageParcelizationConfiguration
                    {
                        AllowDifferentialDfuIfAvailable = false,
                        EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug = true,
                    };

                    (errorCode, ImageParcelizer) = await DeviceFirmwareUpdateImageParcelizerFactory.TryGetImageApplicationPackageParcelizerAsync(PackageInformation, parcelizerSettings: parcelizerSettings).ConfigureAwait(false);
                }
            }

            var creatingParcelizerIsNotSuccess = errorCode != PackageParcelizerCreationError.None;
            if (creatingParcelizerIsNotSuccess)
            {
                // Both branches end in the throw; a reset is done here only if none happened
                // earlier, so the next attempt starts clean.
                if (wasResetPerformed)
                {
                    Logger.Error($"The DFU agent state was reset prior to the attempt to create the application package parcelizer, which failed. Please gather logs and contact a developer.");
                }
                else
                {
                    Logger.Warn($"The device's DFU agent needs to be reset, and the DFU attempted again.");

                    await ResetAgentStateAsync(cancellationToken).ConfigureAwait(false);
                }

                throw new InvalidOperationException($"The DFU agent state was reset. The update to target DFU package ID {PackageId} must be attempted again.");
            }

            // When the agent already holds a validated image, the parcelizer is moved to its end
            // so no parcels are sent; with 500 parcels the next sequence becomes 500.
            if (AgentStatus.State.IsInParameterScriptPackageTransferStage() || AgentStatus.State == DfuStatesV1.ImagePackageValidated)
            {
                nextApplicationPackageSequenceNumber = ImageParcelizer.TotalParcelCount;
            }

            // Clamps the resume point to the parcel count: a reported 620 with 600 parcels resumes
            // at 600.
            await ImageParcelizer.SetNextSequenceNumberAsync(Math.Min(nextApplicationPackageSequenceNumber, ImageParcelizer.TotalParcelCount))
                .ConfigureAwait(false);

            return (noTransferRequired: false, ImageParcelizer);
        }

        /// <summary>
        /// Passes the agent state, error, pending request, and parcel position (next sequence
        /// number out of total) to the progress reporter.
        /// </summary>
        protected override Task ReportPackageTransferProgressUpdateAsync(IDeviceFirmwareUpdateImageParcelizer parcelizer)
        {
            return UpdateProgressReporter.ReportFirmwareUpdateProgressChangedAsync(
                AgentStatus.State,
                AgentStatus.Error,
                AgentStatus.RequestInProgress,
                parcelizer.NextSequenceNumber,
                parcelizer.TotalParcelCount);
        }
    }
}
