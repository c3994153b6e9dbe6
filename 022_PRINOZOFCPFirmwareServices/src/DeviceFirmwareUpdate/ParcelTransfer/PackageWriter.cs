using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    /// <summary>
    /// A <see cref="IPackageParcelWriter"/> that utilizes a set of <see cref="DeviceFirmwareUpdateProBleWriterTypeOperations"/> to prepare for and then transfer a <see cref="PiccoloDeviceFirmwareUpdatePackageParcelizer"/>' parcels to
    /// a pre-specified target BLE device.  Handles resuming previously partially transferred packages.
    /// </summary>
    public abstract class PackageWriter : IPackageParcelWriter
    {
        #region Constructor Parameters, Properties and Fields
        private readonly IDelayService _delayService;
        private readonly IParcelStreamWriter _parcelStreamWriter;
        private readonly TimeSpan _deviceIsReadyForNextParcelTimeoutDuration;

        private readonly ICategorizedLogger _parcelDataOptionalLogger;

        private readonly object _agentStatusFieldLock = new object();

        private IDfuGetStatusV1aResponse _agentStatus;

        /// <summary>
        /// Gets the <see cref="IDeviceFirmwareUpdateImageParcelizerFactory"/> for creating <see cref="IDeviceFirmwareUpdateImageParcelizer"/> to produce parcels from <see cref="IAsset"/>.
        /// </summary>
        protected IDeviceFirmwareUpdateImageParcelizerFactory DeviceFirmwareUpdateImageParcelizerFactory { get; }

        /// <summary>
        /// Gets the <see cref="IDfuPackageAgentStatusReaderEventDecoder"/> to utilize for resetting the device's DFU agent's state.
        /// </summary>
        protected IDfuPackageAgentStatusReaderEventDecoder GetPackageAndAgentStatusCommands { get; }

        /// <summary>
        /// Gets the <see cref="IDeviceFirmwareUpdateRequestOperationAgent"/> that should be utilized for transitioning the DFU Agent to a new state.
        /// </summary>
        protected IDeviceFirmwareUpdateRequestOperationAgent RequestOperationRunner { get; }

        /// <summary>
        /// Gets the <see cref="IDeviceFirmwareUpdateProgressReporter"/> that should be used to report upgrade progress updates as the
        /// hearing aid boots into or initializes a new firmware image.
        /// </summary>
        protected IDeviceFirmwareUpdateProgressReporter UpdateProgressReporter { get; }

        /// <summary>
        /// Gets the <see cref="ICategorizedLogger"/> that should be utilized for DFU Package Transfer logging categories.
        /// </summary>
        protected ICategorizedLogger Logger { get; }

        /// <summary>
        /// Gets or sets a value indiciating whether a bad bitstream error has occurred.
        /// </summary>
        protected bool WasBadBitstreamErrorObservedOnLastPackageTransferAttempt { get; private set; }

        /// <summary>
        /// Gets a value indiciating whether the source firmware expected to be on the device is subject to the 'bad bitstream' bug
        /// and if differential DFU is used it eventually need to be retried with differential dfu disabled.
        /// </summary>
        protected bool IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug { get; }

        /// <summary>
        /// Gets the last observed status of the DFU Agent on the device.  The current value should be read when
        /// beginning to transfer or validate a device firmware upgrade package for any transfer related changes to the
        /// device's agent state. Subsequent updates are pushed to this property and any observers of its
        /// <see cref="IDeviceFirmwareUpdateRequestOperationAgent.AgentStatusChanged"/> event. This is to read the status of <see cref="DeviceFirmwareUpdateProBleCommand.RequestDfuStatus"/>.
        /// </summary>
        protected IDfuGetStatusV1aResponse AgentStatus
        {
            get
            {
                // The lock guards reads and writes of the reference, because status events can
                // arrive on another thread while transfer code reads it.
                lock (_agentStatusFieldLock)
                {
                    return _agentStatus;
                }
            }
            private set
            {
                lock (_agentStatusFieldLock)
                {
                    _agentStatus = value;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="IDfuGetPackageInfoV1aResponse"/> that indicates what package has been transferred to the device.
        /// </summary>
        protected IDfuGetPackageInfoV1aResponse PackageInformation { get; private set; }
        #endregion

        #region IPackageParcelWriter Implementation
        /// <summary>
        /// Gets the numerical identifier of the package parcel being written.
        /// </summary>
        public int PackageId => DeviceFirmwareUpdateImageParcelizerFactory.PackageId;

        /// <summary>
        /// Gets a version of the Package Format that was detected by the PackageParcelizer.  Defined to indicate the design and format of data.
        /// Outside of class, read this property to get the indication of what Format version of the firmware package is written.
        /// </summary>
        public Version PackageFormatVersion => DeviceFirmwareUpdateImageParcelizerFactory.PackageFormatVersion;
        #endregion

        /// <summary>
        /// Initializes a new <see cref="PackageWriter"/> with the required services for transferring and validating a DFU package.
        /// </summary>
        /// <param name="deviceFirmwareUpdateImageParcelizerFactory">The <see cref="IDeviceFirmwareUpdateImageParcelizerFactory"/> for creating <see cref="IDeviceFirmwareUpdateImageParcelizer"/> to produce parcels from <see cref="IAsset"/>.</param>
        /// <param name="getPackageAndAgentStatus">The <see cref="IDfuPackageAgentStatusReaderEventDecoder"/> to utilize for resetting the device's DFU agent's state.</param>
        /// <param name="requestOperationRunner">The <see cref="IDeviceFirmwareUpdateRequestOperationAgent"/> that should be utilized for transitioning the DFU Agent to a new state.</param>
        /// <param name="updateProgressReporter">The <see cref="IDeviceFirmwareUpdateProgressReporter"/> that should be used to report upgrade progress updates as the hearing aid boots into or initializes a new firmware image.</param>
        /// <param name="parcelStreamWriter">The <see cref="IParcelStreamWriter"/> that should be utilized for enumerating parcels and writing them to the device.</param>
        /// <param name="logger">The <see cref="ICategorizedLogger"/> that should be utilized for Device Firmware Upgrade Package Transfer logging categories.</param>
        /// <param name="delayService">The <see cref="IDelayService"/> that should be used to delay execution for a specified <see cref="TimeSpan"/>.  If null, <see cref="DelayService.Common"/> will be used.</param>
        /// <param name="deviceIsReadyForNextParcelTimeoutDuration">An amount of time to wait for the device to finish an command such as an asynchronous parcel write.
        /// If null, a default timeout of 30 seconds will be applied before throwing a <see cref="TimeoutException"/>.</param>
        /// <param name="parcelDataOptionalLogger">An <see cref="ICategorizedLogger"/> that should be utilized for logging the data and generation of each parcel.  Pass null to skip this logging.</param>
        /// <param name="isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug">If true, indicates that the source firmware version which the device is running is subject to the 'bad bitstream' bug and
        /// if differential DFU is used it eventually need to be retried with differential dfu disabled.</param>
        /// <exception cref="ArgumentNullException">If any of the non-optional parameters are null or contain null items.</exception>
        /// <seealso cref="DeviceFirmwareUpdateImageParcelizerFactory"/>
        /// <seealso cref="PackageParcelReceiver"/>
        public PackageWriter(IDeviceFirmwareUpdateImageParcelizerFactory deviceFirmwareUpdateImageParcelizerFactory,
                             IDfuPackageAgentStatusReaderEventDecoder getPackageAndAgentStatus,
                             IDeviceFirmwareUpdateRequestOperationAgent requestOperationRunner,
                             IDeviceFirmwareUpdateProgressReporter updateProgressReporter,
                             IParcelStreamWriter parcelStreamWriter,
                             ICategorizedLogger logger,
                             IDelayService delayService = null,
                             TimeSpan? deviceIsReadyForNextParcelTimeoutDuration = null,
                             ICategorizedLogger parcelDataOptionalLogger = null,
                             bool isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug = false)
        {
            DeviceFirmwareUpdateImageParcelizerFactory = deviceFirmwareUpdateImageParcelizerFactory.ThrowIfNull(nameof(deviceFirmwareUpdateImageParcelizerFactory));
            GetPackageAndAgentStatusCommands = getPackageAndAgentStatus.ThrowIfNull(nameof(getPackageAndAgentStatus));
            RequestOperationRunner = requestOperationRunner.ThrowIfNull(nameof(requestOperationRunner));
            UpdateProgressReporter = updateProgressReporter.ThrowIfNull(nameof(updateProgressReporter));

            _parcelStreamWriter = parcelStreamWriter.ThrowIfNull(nameof(parcelStreamWriter));
            Logger = logger.ThrowIfNull(nameof(logger));

            IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug = isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug;

            // Assign optional constructor parameters.
            _delayService = delayService ?? DelayService.Common;
            // This 30 second default limits how long async writes may report busy without any
            // progress before a TimeoutException is thrown.
            _deviceIsReadyForNextParcelTimeoutDuration = deviceIsReadyForNextParcelTimeoutDuration ?? TimeSpan.FromSeconds(30); // Default to a 30 second timeout to receive DfuWriteParcel responses from the device.
            _parcelDataOptionalLogger = parcelDataOptionalLogger;

            // Setup handling for device DFU state changes.
            RequestOperationRunner.AgentStatusChanged += AgentStatusChanged;
        }
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Dispose of managed resources.
            Dispose(true);
        }

        /// <summary>
        /// Begins asynchronously transferring a <see cref="IAsset"/> to the target device and validating it
        /// as a new firmware update or asset package.  This API expects that the target device is at the appropriate state
        /// and compatible for receiving the provided firmware update or asset package.
        /// </summary>
        /// <param name="useAsyncParcelWriteIfAvailable">If true, asynchronous parcels will be attempted if the device supports them.
        /// If false, the device will be commanded to use the default request/response model for parcel transfer, even if
        /// asynchronous parcel writes are supported.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to monitor for when the user has cancelled the inprogress operation.</param>
        /// <param name="restartPackageTransfer">true to restart the package transfer instead of resuming if allowed on the device, otherwise false. Defaults to attempting to resume if possible.</param>
        /// <param name="delayBetweenWriteParcelCommands">An optional <see cref="TimeSpan"/> to wait between parcel write commands being sent to the device.</param>
        /// <param name="maximumCountOfParcelsToChain">The maximum amount of parcels to chain into a single write command.</param>
        /// <param name="packageConfiguration">An optional asset specific configuration that will be utilized by the <see cref="PackageDefinitionParcelizer"/>. If null, a default configuration will be used.</param>
        /// <returns>A <see cref="Task"/> that upon successful completion signals the package was transferred successfully to the device.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="delayBetweenWriteParcelCommands"/> is not null and indicates a <see cref="TimeSpan"/> of negative duration.</exception>
        /// <exception cref="InvalidOperationException">On the device DFU Agent response to the initial <see cref="IDfuCanResumeV1aResponse"/>, the device returns error "OTA not started/DFU not in progress", </exception>
        /// <exception cref="BadBitstreamException">On the device DFU Agent response to async <see cref="IDfuWriteParcelV1aResponse"/>, returns error of "Bad Bitstream" and determines the <see cref="PackageWriter"/> is to use differential DFU. This device must retry the DFU update.</exception>
        /// <exception cref="OperationCanceledException">If the <paramref name="cancellationToken"/> was cancelled prior to or while transferring or validating the target package.</exception>
        public async Task TransferPackageAsync(bool useAsyncParcelWriteIfAvailable, CancellationToken cancellationToken, bool restartPackageTransfer = false, TimeSpan? delayBetweenWriteParcelCommands = null, int maximumCountOfParcelsToChain = 16, PackageParcelizationConfiguration packageConfiguration = null)
        {
            var timingLogMessage = new StringBuilder(512);
            Logger.Info(() => $"{nameof(TransferPackageAsync)} called for package ID {PackageId}. Use async parcel writes if available: {useAsyncParcelWriteIfAvailable}, are async parcel writes available: {_parcelStreamWriter.AsyncParcelWritesSupported}.");
            // A null delay makes this comparison false, so only a non-null negative value is
            // rejected.
            if (delayBetweenWriteParcelCommands < TimeSpan.Zero)
            {
                Logger.Error($"A minimum delay between subsequent write parcel commands was provided, but it was a negative TimeSpan.");
                throw new ArgumentOutOfRangeException(nameof(delayBetweenWriteParcelCommands), "A non-negative delay between subsequence DFU Parcel Write commands must be provided if delayBetweenWriteParcelCommands is not null.");
            }

            // Wait for the agent to be in a position to accept a new transfer.
            // Check the state of the device. Certain states don't allow restarts and need special handling.
            await ReadCurrentAgentStateFromDeviceAsync(cancellationToken).ConfigureAwait(false);
            // A restart requested by the caller forces a reset even when the device state would
            // allow the transfer to resume.
            var resetAgentStateIfRunning = IsAgentStateResetRequiredForUpdatePackage() || restartPackageTransfer;
            // This reads PackageInformation and AgentStatus, so it must stay after
            // ReadCurrentAgentStateFromDeviceAsync, which fills both.
            timingLogMessage.AppendLine($"\tPre-transfer Agent State: { AgentStatus.State }, Package ID/Sequence Number: { PackageInformation.DfuId }/{ PackageInformation.SequenceNumber }, Reset Required: { resetAgentStateIfRunning }.");

            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            (var transferAlreadyComplete, var parcelizer) = await PrepareForPackageTransferAndReturnParcelizerAsync(cancellationToken, resetAgentStateIfRunning, packageConfiguration).ConfigureAwait(false);
            timer.Stop();
            timingLogMessage.AppendLine($"\tElapsed package preparation/resume time: {timer.ElapsedMilliseconds}ms, transfer already complete: {transferAlreadyComplete}.");

            // Begin transferring parcels of the Asset to the hearing aid.
            if (!transferAlreadyComplete)
            {
                timer.Restart();
                await TransferStreamOfPackageParcelsAsync(useAsyncParcelWriteIfAvailable, parcelizer, maximumCountOfParcelsToChain, cancellationToken, delayBetweenWriteParcelCommands).ConfigureAwait(false);
                timer.Stop();
                timingLogMessage.AppendLine($"\tElapsed application package transfer time: {timer.ElapsedMilliseconds}ms.");
            }

            // Only InvalidOperationException from post-processing triggers the agent reset below.
            // Other exceptions pass through, and the timing log is written in either case.
            try
            {
                timer.Restart();
                await PerformPostTransferProcessingAsync(cancellationToken).ConfigureAwait(false);
                timer.Stop();
                timingLogMessage.AppendLine($"\tElapsed post-processing application package transfer time: {timer.ElapsedMilliseconds}ms.");
            }
            catch (InvalidOperationException)
            {
                // If the error occurs after the asset is transferred (such as package validation). We need to reset the package
                // because it was likely a bad or corrupt package.
                if (AgentStatus.State == DfuStatesV1.UpdateFailed ||
                    AgentStatus.State == DfuStatesV1.ImagePackageValidationFailed)
                {
                    Logger.Warn($"Package validation failed for package ID: {PackageId:X}, resetting DFU agent.");
                    await ResetAgentStateAsync(cancellationToken).ConfigureAwait(false);
                }

                // Rethrow the exception so upper levels know an exception happened/state transitions were incorrect
                throw;
            }
            finally
            {
                // The timing summary is logged whether post-processing succeeds or fails. Failures
                // during preparation or transfer happen before this try block and are not logged
                // here.
                Logger.Info(timingLogMessage.ToString());
            }
        }

        #region User Implemented Operation Logic
        /// <summary>
        /// Prepares the device DFU agent for transferring a new device firmware upgrade or asset package and returns
        /// the <see cref="IDeviceFirmwareUpdateImageParcelizer"/> to use for transferring parcels.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to monitor for when the user has cancelled the inprogress operation.</param>
        /// <param name="restartPackageTransfer">If true, will reset the agent's state and force a full package transfer, otherwise
        /// will attempt to resume a previous transfer if the device supports it.</param>
        /// <param name="parcelizerSettings">An optional asset specific configuration that will be utilized by the <see cref="PackageDefinitionParcelizer"/>.</param>
        /// <returns>A <see cref="Task"/> that upon successful completion returns an <see cref="IDeviceFirmwareUpdateImageParcelizer"/> that should be used
        /// to supply DFU image or asset parcels, or null if the device indicates the requested image to be written is already on the target device.</returns>
        protected abstract Task<(bool transferAlreadyComplete, IDeviceFirmwareUpdateImageParcelizer parcelizer)> PrepareForPackageTransferAndReturnParcelizerAsync(CancellationToken cancellationToken, bool restartPackageTransfer = false, PackageParcelizationConfiguration parcelizerSettings = null);

        /// <summary>
        /// Performs any required post-transfer processing, such as transitioning the device DFU Agent or hearing aid to a new state.  Optionally
        /// this can include confirming that the packages have actually transferred and failing if they have not.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to monitor for when the user has cancelled the
        /// inprogress operation.</param>
        /// <returns>A <see cref="Task"/> that when successfully completed indicates the package has been successfully transferred.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the device indicates sucessful package transfer but some post-transfer
        /// processing determines that the package transfer was unsuccessful and needs to be restarted.</exception>
        protected abstract Task PerformPostTransferProcessingAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Reports a progress update for the percentage of parcels that have been written to the device.
        /// </summary>
        /// <param name="parcelizer">The <see cref="IDeviceFirmwareUpdateImageParcelizer"/> that was used to enumerate all parcels in a package.</param>
        /// <returns>A <see cref="Task"/> that, when awaited, indicates the progress has been reported.</returns>
        protected abstract Task ReportPackageTransferProgressUpdateAsync(IDeviceFirmwareUpdateImageParcelizer parcelizer);

        /// <summary>
        /// Determines whether the package transfer is complete by reading information from the Device.
        /// </summary>
        /// <returns>A task that, when awaited, returns whether or not the package transfer is complete. True indicates the package is transferred,
        /// otherwise not transferred and should be retransferred if desired.</returns>
        public abstract Task<bool> ReadIsPackageTransferCompleteAsync();
        #endregion

        #region Shared Implementation Utilities for Derieved Classes
        private async Task TransferStreamOfPackageParcelsAsync(bool useAsyncParcelWriteIfAvailable, IDeviceFirmwareUpdateImageParcelizer parcelizer, int maximumCountOfParcelsToChain, CancellationToken cancellationToken = default, TimeSpan? delayBetweenWriteParcelCommands = null)
        {
            var firstChainParcelSequenceNumber = 0;
            // This is the starting busy backoff. It doubles on each consecutive busy response and
            // is reset after every fully successful chain.
            var asyncParcelWriteBackoffWindow = TimeSpan.FromMilliseconds(16);

            // Async writes are used only when the caller asks for them and the stream writer
            // reports that it supports them.
            var usingAsyncParcelWrites = useAsyncParcelWriteIfAvailable && _parcelStreamWriter.AsyncParcelWritesSupported;
            // The starting value of -1 makes sequence number 0 count as the expected next chain in
            // the backoff check, before any chain has succeeded.
            var mostRecentWrittenSequenceNumber = -1;
            try
            {
                if (usingAsyncParcelWrites)
                {
                    // Disable event based responses and enable agent state queries and parcel response queries.
                    await RequestOperationRunner.ReadAgentStatusAndModifyEventSubscriptionsAsync(false).ConfigureAwait(false);
                }

                // The timeout clock starts before the first chain is written, so a device that is
                // busy from the very start is still timed out.
                var waitForAsyncParcelWriteToCompleteStartTimestamp = DateTimeOffset.UtcNow;
                WasBadBitstreamErrorObservedOnLastPackageTransferAttempt = false;

                await foreach (var (FirstChainParcelSequenceNumber, WriteCommandResponses) in _parcelStreamWriter.WriteParcelsAsync(parcelizer, usingAsyncParcelWrites, cancellationToken, maximumCountOfParcelsToChain, _parcelDataOptionalLogger).WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    firstChainParcelSequenceNumber = FirstChainParcelSequenceNumber;
                    // Any single success in an async chain counts as progress and restarts the
                    // busy timeout clock. A chain that is partly accepted therefore never counts
                    // toward the timeout.
                    if (usingAsyncParcelWrites && WriteCommandResponses.Any(x => x == DfuErrors.NoError))
                    {
                        // Always reset the start time to 'now' since a success response (to confirm the whole package was written) was received.
                        waitForAsyncParcelWriteToCompleteStartTimestamp = DateTimeOffset.UtcNow;
                    }

                    // Determine if all parcels were written successfully.
                    if (WriteCommandResponses.All(x => x == DfuErrors.NoError))
                    {
                        // all parcels are written successfully, move to the next chain and reset the async parcel write response timestamp.
                        mostRecentWrittenSequenceNumber = firstChainParcelSequenceNumber;
                        // After a fully successful chain the backoff drops back to its 16 ms
                        // starting value, so a later busy period starts small again.
                        asyncParcelWriteBackoffWindow = TimeSpan.FromMilliseconds(16);
                        // Ensure we report firmware upgrade progress updates during the transfer (for every N bytes
#pragma warning disable IDE0001 // Simplify Names
                        await ReportPackageTransferProgressUpdateAsync(parcelizer).ConfigureAwait(false);
#pragma warning restore IDE0001 // Simplify Names

                        // The inter-command delay is skipped after the last chain has been
                        // generated, so nothing waits once no parcels remain.
                        if (delayBetweenWriteParcelCommands is not null && !parcelizer.AllParcelsGenerated)
                        {
                            await _delayService.DelayAsync(delayBetweenWriteParcelCommands.Value, cancellationToken).ConfigureAwait(false);
                        }

                        continue;
                    }

                    var firstError = WriteCommandResponses.FirstOrDefault(x => x != DfuErrors.NoError);

                    var isTargetStateFailedWriteParcelResponse = usingAsyncParcelWrites && firstError == DfuErrors.WrongModeForParcelDelivery;
                    // Backoff only grows when the busy chain is the one right after the last fully
                    // written chain, which means the device is still working on the previous async
                    // write. The growth stops once the window reaches 4096 ms. Starting from 16
                    // ms, doubling gives 32, 64, and so on up to 4096.
                    if (isTargetStateFailedWriteParcelResponse &&
                        firstChainParcelSequenceNumber == mostRecentWrittenSequenceNumber + 1 &&
                        asyncParcelWriteBackoffWindow.TotalMilliseconds < 4096) // Don't make the backoff so long that it appears unresponsive.
                    {
                        // Received the device busy response so double-back off.
                        asyncParcelWriteBackoffWindow = asyncParcelWriteBackoffWindow.Add(asyncParcelWriteBackoffWindow);
                        Logger.Info($"The DFU agent is still processing the previous async parcel write of sequence number {firstChainParcelSequenceNumber - 1}. Increasing backoff to {asyncParcelWriteBackoffWindow.TotalMilliseconds} milliseconds.");
                    }

#pragma warning disable IDE0019 // Use Pattern Matching
                    // This check comes before the busy-retry branch, so a reset-required error
                    // anywhere in the chain wins over a busy response.
                    if (WriteCommandResponses.Any(x => x.GetIsUpdateAgentResetRequired()))
                    {
                        // Check if we're using differential DFU.  If the error was a possible bad bitstream error, we will need to retry the DFU update.
                        // Let the caller know the situation so that the caller can retry with differential disabled.
                        if (parcelizer.CurrentAsset.NvmDataParcelEncodingMode == Parcelization.Parcelizers.NvmParcelDataEncoding.Differential)
                        {
                            // Assignment inside the condition is deliberate: the flag is set to
                            // the result of the check, so a non-bad-bitstream error here leaves it
                            // false even though it was cleared before the loop.
                            if (WasBadBitstreamErrorObservedOnLastPackageTransferAttempt = firstError.GetIsPossibleDifferentialBitstreamContentError())
                            {
                                Logger.Info($"The DFU agent on the device returned {firstError} in response to a DfuWriteParcel command, must retry with differential DFU disabled: {IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug}.");
                            }
                        }
                        // The reset is skipped only when the source firmware is vulnerable and a
                        // bad bitstream was seen, leaving the agent state for the caller's retry
                        // with differential DFU disabled. In every other reset-required case the
                        // agent is reset here.
                        if (!IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug || WasBadBitstreamErrorObservedOnLastPackageTransferAttempt == false)
                        {
                            // Not a differential "bad bitstream", to a normal reset with the standard messages.
                            Logger.Info($"The DFU agent on the device needs to be reset.");
                            await ResetAgentStateAsync(cancellationToken).ConfigureAwait(false);
                        }
                        // This throw runs after any reset above, so the caller receives
                        // BadBitstreamException whether or not the agent was reset. The second
                        // argument tells the caller whether the source firmware is the vulnerable
                        // kind.
                        if (WasBadBitstreamErrorObservedOnLastPackageTransferAttempt)
                        {
                            throw new BadBitstreamException($"The DFU agent on the device returned {DfuErrors.BadBitstream} in response to a DfuWriteParcel command, must retry with differential DFU disabled: {IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug}.", IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug);
                        }
                    }
#pragma warning restore IDE0019 // Use Pattern Matching
                    else if (isTargetStateFailedWriteParcelResponse)
                    {
                        // The time is measured from the last success, or from the start of the
                        // loop if there has been none. So the limit is the total time without
                        // progress, not the time spent on one busy response.
                        var dfuBusyResolutionDuration = DateTimeOffset.UtcNow - waitForAsyncParcelWriteToCompleteStartTimestamp;
                        if (dfuBusyResolutionDuration.TotalMilliseconds > _deviceIsReadyForNextParcelTimeoutDuration.TotalMilliseconds)
                        {
                            Logger.Error($"It has taken over {_deviceIsReadyForNextParcelTimeoutDuration.TotalMilliseconds} milliseconds for the device to process async parcel sequence number {firstChainParcelSequenceNumber - 1}, something is wrong.");
                            throw new TimeoutException($"Timed out waiting for the device to finish processing the async parcel write of sequence number {firstChainParcelSequenceNumber - 1}.");
                        }

                        // The 4096 ms cap keeps the delay bounded even though the doubling check
                        // above can push the window past that value before it stops growing.
                        await _delayService.DelayAsync(TimeSpan.FromMilliseconds(Math.Min(asyncParcelWriteBackoffWindow.TotalMilliseconds, 4096)), cancellationToken).ConfigureAwait(false);
                        // The loop continues with the next yielded item. Which parcels come next
                        // after a busy response is decided by the parcel stream writer.
                        continue;
                    }

                    // The parcel chain could not be written.
                    throw new InvalidOperationException($"Failed to write {WriteCommandResponses.Count} parcels starting at sequence number {firstChainParcelSequenceNumber}, error code: {firstError}");
                }
            }
            finally
            {
                if (usingAsyncParcelWrites)
                {
#pragma warning disable IDE0001 // Simplify Names
                    // Event-based status is turned back on in the finally block, so it is restored
                    // even when the loop throws, including on a timeout, a bad bitstream or
                    // cancellation.
                    await RequestOperationRunner.ReadAgentStatusAndModifyEventSubscriptionsAsync(true).ConfigureAwait(false);
#pragma warning restore IDE0001 // Simplify Names

                    // Ensure the device has all parcels.
#pragma warning disable IDE0001 // Simplify Names
                    await RequestOperationRunner.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync(default).ConfigureAwait(false);
#pragma warning restore IDE0001 // Simplify Names
                }
            }
        }

        /// <summary>
        /// Reads the current DFU agent state to see how resuming the upgrade should be handled.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to monitor for when the user has cancelled the inprogress operation.</param>
        /// <returns>A <see cref="Task"/> that upon successful completion will have up to date observable <see cref="AgentStatus"/> and <see cref="PackageInformation"/> properties.</returns>
        protected async Task ReadCurrentAgentStateFromDeviceAsync(CancellationToken cancellationToken = default)
        {
            // Wait for the DFU agent to finish any pending actions.  It is important to block here so that the state is guaranteed to never
            // exist in a state where the device wants to restart while we're waiting to start the target image transfer.
#pragma warning disable IDE0001 // Simplify Names
            var deviceDfuStatus = await RequestOperationRunner.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync(cancellationToken).ConfigureAwait(false);
#pragma warning restore IDE0001 // Simplify Names
            // The result of the wait is stored through the locked setter, because
            // AgentStatusChanged can also write it from an event.
            AgentStatus = deviceDfuStatus;
            Logger.Info(() => $"Retrieved DFU status, state: {AgentStatus.State}, last error code: {AgentStatus.Error}");
            var packageInfo = await GetPackageAndAgentStatusCommands.GetDeviceFirmwareUpgradePackageInformationAsync().ConfigureAwait(false);
            PackageInformation = packageInfo;
            // A DfuId of zero is treated as meaning that no previous transfer is recorded.
            if (PackageInformation.DfuId != 0)
            {
                Logger.Info($"Retrieved current device DFU package identifier {PackageInformation.DfuId:X}, next expected sequence number: {PackageInformation.SequenceNumber}");
            }
            else
            {
                Logger.Info($"No record of a previous package transfer attempt was stored on the device.");
            }

            //Now see if we are in a "bad bitstream" scenario
            if (IsSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug &&
                DeviceFirmwareUpdateImageParcelizerFactory.GetIsDifferentialDfuSupported() &&
                AgentStatus.Error == DfuErrors.BadBitstream &&
                AgentStatus.State.IsInApplicationPackageTransferStage() &&
                PackageInformation.DfuId == PackageId.ToMobileCompliantUInt())
            {
                WasBadBitstreamErrorObservedOnLastPackageTransferAttempt = true;
            }
        }

        /// <summary>
        /// Resets the DFU Agent on the device.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to monitor for when the user has cancelled the inprogress operation.</param>
        /// <returns>A task that upon successful completion indicates the device's DFU agent has been reset to a state suitable for receiving a new XDFU package.</returns>
        protected async Task ResetAgentStateAsync(CancellationToken cancellationToken)
        {
            // Don't reset if the device is either attempting to reboot (target firmware) or already booted on the target firmware and can't be reset.
            if (AgentStatus.State == DfuStatesV1.StartingTarget ||
                AgentStatus.State == DfuStatesV1.ReconnectingTarget ||
                AgentStatus.State == DfuStatesV1.FinalizingUpdate ||
                AgentStatus.State == DfuStatesV1.RestartingTarget)
            {
                Logger.Error("Cannot reset the DFU agent's state while running the target image when the target firmware image has not completed being confirmed." + Environment.NewLine + "\t" +
                    $"Current state: {AgentStatus.State}, Error (if any): {AgentStatus.Error}");
                throw new InvalidOperationException("Cannot reset the DFU agent's state while running the unconfirmed target image.");
            }

            // The Initialization starting state does not need to be set, all others need reset.
            if (AgentStatus.State != DfuStatesV1.Ready)
            {
                await RequestOperationRunner.RequestOperationAndWaitForTargetStateTransitionAsync(
                    DfuRequestsV1.Reset, DfuStatesV1.Ready, cancellationToken).ConfigureAwait(false);
            }

            // Reset the target package information since we're transitioning back to needing 'write image confirmation' (aka DfuPrepare) operation.
            await RequestOperationRunner.RequestOperationAndWaitForTargetStateTransitionAsync(
                DfuRequestsV1.Reset, DfuStatesV1.AwaitingTransfer, cancellationToken).ConfigureAwait(false);
            // The order is fixed: Finish leads to Initialization, Start leads to
            // AwaitingImageConfirmation, and Prepare leads to AwaitingData. Each step waits for
            // its target state before the next request is sent.
            await RequestOperationRunner.RequestOperationAndWaitForTargetStateTransitionAsync(
                DfuRequestsV1.Prepare, DfuStatesV1.ReadyToDownload, cancellationToken).ConfigureAwait(false);
            var remainingBytes = default(ArraySegment<byte>);
            // The cached package info is replaced with all-zero identifier fields, so the next
            // IsAgentStateResetRequiredForUpdatePackage sees a package mismatch unless the package
            // ID maps to zero.
            PackageInformation = new DfuGetPackageInfoV1aResponse(new ArraySegment<byte>(DfuGetPackageInfoV1aResponse.ToBytes(0, 0, 0).ToArray()), out remainingBytes);
        }

        /// <summary>
        /// Returns a value indicating whether the device firmware package being transferred is different than the one the device
        /// is expecting to receive or is in a state where the device indicates it needs to be reset.
        /// </summary>
        /// <returns>True if the device DFU Agent's state needs to be reset, otherwise false to indicate a suitable target DFU state to resume transferring a package from.</returns>
        protected bool IsAgentStateResetRequiredForUpdatePackage()
        {
            // Both sides are compared in the device's unsigned form, using the same conversion as
            // the bad-bitstream check.
            if (PackageInformation.DfuId != PackageId.ToMobileCompliantUInt())
            {
                // Different package than device was expecting to receive.
                Logger.Info($"Current DFU Package ID on the aid doesn't match the provided DFU Package ID. Aid: {PackageInformation.DfuId}, Current: {PackageId.ToMobileCompliantUInt()}");
                return true;
            }
            // Any state ordered before AwaitingData means the agent has not been prepared for
            // data, so resuming is impossible. This relies on the enum order of DfuStatesV1.
            if (AgentStatus.State < DfuStatesV1.ReadyToDownload)
            {
                return true;
            }

            if (AgentStatus.Error.GetIsUpdateAgentResetRequired())
            {
                return true;
            }

            // Only these states allow resuming, including the failure and validation states and the
            // script package's stages, which both writers resume from. Any other state at or beyond
            // AwaitingData forces a reset.
            switch (AgentStatus.State)
            {
                case DfuStatesV1.ReadyToDownload:
                case DfuStatesV1.DownloadingImagePackage:
                case DfuStatesV1.UpdateFailed:
                case DfuStatesV1.ValidatingImagePackage:
                case DfuStatesV1.ImagePackageValidationFailed:
                case DfuStatesV1.ImagePackageValidated:
                case var state when state.IsInParameterScriptPackageTransferStage():
                    return false;
                default:
                    return true;
            }
        }
        #endregion

        #region Internal / Private Logic
        /// <summary>
        /// This is called from the agent's event, so it can run at any time during a transfer and
        /// replace the status read by other methods.
        /// </summary>
        private void AgentStatusChanged(object sender, IDfuGetStatusV1aResponse newStatus)
        {
            AgentStatus = newStatus;
        }
        #endregion

        #region IDisposable Support
        private bool _disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The event handler is removed only on explicit disposal. Without this, the
                    // agent would keep a reference to the writer through the subscription made in
                    // the constructor.
                    RequestOperationRunner.AgentStatusChanged -= AgentStatusChanged;
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
