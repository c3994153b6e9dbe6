/*
 * Transfers the parameter script package to the device after the application image package has
 * been validated. Before sending parcels it checks the DFU agent: if a reset is required it resets
 * the agent and fails, since the image package must then be sent again; otherwise it accepts only
 * ImagePackageValidated, DownloadingScriptPackage or ScriptPackageValidated. From there it may
 * request DownloadScriptPackage to enter or rewind to the script download state, then builds a
 * script parcelizer with 256-byte parcels. Once parcels are sent, it requests script validation
 * and waits for ScriptPackageValidated, while progress reports pair a fixed application-package
 * count with the script parcelizer's position.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    /// <summary>
    /// Relies on base class members AgentStatus, PackageInformation, RequestOperationRunner and
    /// DeviceFirmwareUpdateImageParcelizerFactory, whose values must be current when the overrides
    /// run.
    /// </summary>
    internal class ParameterScriptPackageWriter : PackageWriter
    {
        private readonly IParameterScriptPackageDataGenerator _parameterScriptGenerator;
        private readonly IVoiceDataFileMigration _voiceFileDataMigration;

        /// <summary>
        /// Set to 1000 at each preparation call and used only in progress reports; it is never
        /// derived from the actual application package.
        /// </summary>
        private int _applicationPackageParcelCount;

        /// <summary>
        /// Only the script generator is null-checked; the voice migration may be null, as
        /// PackageWriterFactory always passes.
        /// </summary>
        public ParameterScriptPackageWriter(IParameterScriptPackageDataGenerator parameterScriptGenerator,
                                            IVoiceDataFileMigration voiceFileDataMigration,
                                            IDeviceFirmwareUpdateImageParcelizerFactory deviceFirmwareUpdateImageParcelizerFactory,
                                            IDfuPackageAgentStatusReaderEventDecoder getPackageAndAgentStatus,
                                            IDeviceFirmwareUpdateRequestOperationAgent requestOperationRunner,
                                            IDeviceFirmwareUpdateProgressReporter updateProgressReporter,
                                            IParcelStreamWriter parcelStreamWriter,
                                            ICategorizedLogger logger)
            : base(deviceFirmwareUpdateImageParcelizerFactory, getPackageAndAgentStatus, requestOperationRunner, updateProgressReporter,
                   parcelStreamWriter, logger)
        {
            _parameterScriptGenerator = parameterScriptGenerator.ThrowIfNull(nameof(parameterScriptGenerator));
            _voiceFileDataMigration = voiceFileDataMigration;
        }

        /// <summary>
        /// Always reports the transfer as incomplete, with no query to the device.
        /// </summary>
        public override Task<bool> ReadIsPackageTransferCompleteAsync()
        {
            var result = Task.FromResult(false);

            return result;
        }

        /// <summary>
        /// Requests ValidateScriptPackage and waits until the agent reaches ScriptPackageValidated;
        /// if the runner throws or is cancelled, the success message is never logged.
        /// </summary>
        protected override async Task PerformPostTransferProcessingAsync(CancellationToken cancellationToken)
        {
            Logger.Info("Attempting to validate the Parameter Script Package.");

            await RequestOperationRunner.
                RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.ValidateScriptPackage, DfuStatesV1.ScriptPackageValidated, cancellationToken)
                .ConfigureAwait(false);

            Logger.Info($"Parameter Script Package validation passed for package ID: {PackageId:X}, ready to switch to target image.");
        }

        /// <summary>
        /// Returns the parcelizer for the script package after bringing the agent into
        /// DownloadingScriptPackage; the restartPackageTransfer and parcelizerSettings arguments
        /// are not read here.
        /// </summary>
        protected override async Task<(bool, IDeviceFirmwareUpdateImageParcelizer)> PrepareForPackageTransferAndReturnParcelizerAsync(CancellationToken cancellationToken, bool restartPackageTransfer = false, PackageParcelizationConfiguration parcelizerSettings=null)
        {
            // ensure the device is in the correct state for transferring the pars file (either directly from the Application Package Download state or a second time following a failed attempt)

            if (IsAgentStateResetRequiredForUpdatePackage())
            {
                // the device was in an error state that can only be cleared by a DFU Agent reset and this was not done after transfer of the DFU Image

                Logger.Warn($"The device's DFU Agent needs to be reset to transfer the DFU Image for update package ID {PackageId}, the Application Package needs to be transferred again. Cannot transfer the Parameter Script Package.");

                // The reset runs before the throw, so the agent is cleared even though this call
                // fails and the caller must start again from the application package.
                await ResetAgentStateAsync(cancellationToken).ConfigureAwait(false);

                // Thrown after every reset, so no script parcels are sent on this path.
                throw new InvalidOperationException("The DFU Agent has been reset; the Application Package must be transferred again.");
            }

            // Assigned before the state check, so it holds 1000 even when the next check throws.
            _applicationPackageParcelCount = 1000;

            // Any other state, such as DownloadingImagePackage or ReadyToDownload, stops the
            // transfer with an exception before any request is made.
            if ((AgentStatus.State != DfuStatesV1.ImagePackageValidated)
             && (AgentStatus.State != DfuStatesV1.DownloadingScriptPackage)
             && (AgentStatus.State != DfuStatesV1.ScriptPackageValidated))
            {
                Logger.Error($"The current DFU Agent state of {AgentStatus.State} is not one of the states we can transition to transferring the Parameter Script Package from.");

                throw new InvalidOperationException("The DFU Agent is not an acceptable state to rewind and/or transfer the Parameter Script Package.");
            }

            // Defaults to true; only one case below clears it, so ImagePackageValidated and
            // ScriptPackageValidated both lead to a DownloadScriptPackage request.
            var transitionToTransferState = true;

            if (AgentStatus.State == DfuStatesV1.ImagePackageValidated)
            {
                Logger.Info("Preparing to transition to the Parameter Script Package transfer state.");
            }
            else
            {
                // Example: state DownloadingScriptPackage with sequence number 0 skips the
                // request, while the same state with sequence number 5 falls to the else branch
                // and requests DownloadScriptPackage again to rewind.
                if ((AgentStatus.State == DfuStatesV1.DownloadingScriptPackage) && (PackageInformation.SequenceNumber == 0))
                {
                    Logger.Info("The device is already at the parameter script download state; no additional transitions are required.");

                    transitionToTransferState = false;
                }
                else
                {
                    Logger.Info("An old Parameter Script Package has already been transferred, rewinding the DFU Agent on the device.");
                }
            }

            // The request waits for DownloadingScriptPackage, so the parcelizer below is only
            // built once the agent has reached the download state.
            if (transitionToTransferState)
            {
                await RequestOperationRunner.
                    RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.DownloadScriptPackage, DfuStatesV1.DownloadingScriptPackage, cancellationToken)
                    .ConfigureAwait(false);

                Logger.Info("Transitioned to the Parameter Script Package transfer state.");
            }
            // Each call builds a new parcelizer from the stored generator and voice migration,
            // with a parcel data length of 256 bytes.
            var deviceFirmwareUpdateImageParcelizer = await DeviceFirmwareUpdateImageParcelizerFactory
                .GetImageParameterScriptPackageParcelizerAsync(_parameterScriptGenerator, _voiceFileDataMigration, ParcelDataByteLength.TwoFiftySix)
                .ConfigureAwait(false);

            // The first element is false on every path that returns here.
            return (false, deviceFirmwareUpdateImageParcelizer);
        }

        protected override Task ReportPackageTransferProgressUpdateAsync(IDeviceFirmwareUpdateImageParcelizer parcelizer)
        {
            // Passes the current agent state, error and request flag, then the fixed application
            // count twice, then the script parcelizer's next sequence number and total parcel
            // count, so only the last pair moves as script parcels go out.
            var operation = UpdateProgressReporter.ReportFirmwareUpdateProgressChangedAsync(AgentStatus.State, AgentStatus.Error, AgentStatus.RequestInProgress
                                                          , _applicationPackageParcelCount, _applicationPackageParcelCount
                                                          , parcelizer.NextSequenceNumber, parcelizer.TotalParcelCount);

            return operation;
        }
    }
}
