/*
 * Drives a device's firmware-update component through its sequence: a parcel-by-parcel transfer of
 * the application package, a transfer of a parameter script package, the command that switches
 * images, and confirmation of the target image through the new protocol. The script package can
 * come from a supplied generator, from raw caller bytes, or from target values combined with a
 * migration strategy. All three script paths go through one private helper, which gets a script
 * writer from the factory and sets a flag only once the transfer succeeds. The image switch
 * refuses to run until that flag is set, and an application transfer, a BLE disconnect or any
 * switch attempt clears it. One async lock serializes the transfer and switch calls with
 * disconnect handling and disposal, so callers must go application package, script, switch, then
 * confirm.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// An instance of this class encodes operation knowledge about the DFU component of firmware, with emphasis
    /// on updating images.
    /// 
    /// This Device Firmware Update Agent instance does not maintain an awareness of other components in firmware outside of DFU.
    /// 
    /// The caller is expected to utilize this class to transfer a complete and validated update package to the device,
    /// transfer a parameter script package, command the image switch, and confirm the target image.
    /// </summary>
    public class DeviceFirmwareUpdateAgent : IDeviceFirmwareUpdateAgent
    {
        /// <summary>
        /// Shared by every method and by the static helpers, which receive it as an argument.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Sends the image-switch request and raises status events; the constructor subscribes to
        /// those events and Dispose unsubscribes and then disposes this object.
        /// </summary>
        private readonly IDeviceFirmwareUpdateRequestOperationAgent _requestOperationAgent;
        /// <summary>
        /// Owned by this agent: Dispose disposes it. The public progress event is forwarded
        /// straight to it.
        /// </summary>
        private readonly IDeviceFirmwareUpdateProgressReporter _updateProgressReporter;

        /// <summary>
        /// Used twice: once in the constructor for the long-lived application writer, and again on
        /// every script transfer for a fresh script writer.
        /// </summary>
        private readonly IPackageWriterFactory _packageWriterFactory;

        // Caching this instance keeps the package in-progress state across calls of TransferPackage.
        private readonly IPackageParcelWriter _applicationPackageParcelWriter;
        
        /// <summary>
        /// When false, every transfer is forced to send one parcel per command, whatever count the
        /// caller asks for.
        /// </summary>
        private readonly bool _allowChainingWriteParcelCommands;
        /// <summary>
        /// Supplies the source device's metadata provider and logical parameter interface version
        /// for script generation.
        /// </summary>
        private readonly ILogicalParameterAccessAndConfiguration _logicalParameterAccessAndConfiguration;

        /// <summary>
        /// May be null; it is only read through null-conditional access or passed on to the
        /// generator factory.
        /// </summary>
        private readonly DeviceFirmwareUpdateConfiguration _optionalConfiguration;
        /// <summary>
        /// Passed to the generator factory when scripts are built from target values.
        /// </summary>
        private readonly IProductUpdateDataProvider _productUpdateDataProvider;
        // Test hook needed to instantiate spies and stubs.
        private readonly IParameterScriptPackageDataGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// May be null; it is handed to the default generator factory.
        /// </summary>
        private readonly IDirectoryService _directoryService;

        // We currently support BLE device connection only. For other connection types(like USB, etc..),
        // additional logic has to be added as required.
        private readonly IBleDeviceConnection _bleDeviceConnection;
        /// <summary>
        /// A Nito.AsyncEx lock, which is not reentrant. Public methods take it once and then call
        /// only private helpers that do not lock, so no path locks twice.
        /// </summary>
        private readonly AsyncLock _apiLock = new AsyncLock();

        /// <summary>
        /// Gate for the image switch. It is set only after a script transfer finishes without
        /// throwing, and cleared by a new application transfer, the start of any script transfer, a
        /// switch attempt, or a BLE disconnect.
        /// </summary>
        private bool _parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection;
        /// <summary>
        /// Set once under the lock. The guarded API methods then throw ObjectDisposedException, and
        /// the disconnect handler does nothing.
        /// </summary>
        private bool _disposed;

        /// <inheritdoc />
        public event EventHandler<DeviceFirmwareUpdateImageTransferStatus> FirmwareUpdateProgressChanged
        {
            // Handlers attach to the reporter itself, so they receive whatever the reporter
            // raises, including the status forwarded by DeviceFirmwareUpdateAgentStatusChanged.
            add { _updateProgressReporter.FirmwareUpdateProgressChanged += value; }
            remove { _updateProgressReporter.FirmwareUpdateProgressChanged -= value; }
        }

        /// <summary>
        /// Provides access to the update package, which provides metadata to the agent.
        /// </summary>
        public IDeviceFirmwareUpdatePackage UpdatePackage { get; }

        /// <summary>
        /// Provides update path content based on AFS metadata - the update contents and AFS can be used to assist in
        /// compatibility checks.
        /// </summary>
        public IUpdatePathAfsCompatibility UpdatePathAfsMetadata { get; }

        /// <summary>
        /// This is the common set of Script Capabilities used when generating parameter scripts.
        /// It is provided to the constructor, and it is the intersection of the set of capabilities
        /// on the device and the set of capabilities that the target package supports.
        /// </summary>
        public IReadOnlyCollection<DfuGetScriptCapabilities> SourceDeviceAndTargetPackageCommonScriptCapabilities { get; }

        /// <summary>
        /// Read live from the cached application package writer, so it reflects that writer's
        /// state.
        /// </summary>
        public Version PackageFormatVersion
        {
            get { return _applicationPackageParcelWriter.PackageFormatVersion;}
        }

        /// <summary>
        /// Creates an agent for updating the firmware of the connected device.
        /// </summary>
        /// <param name="deviceConnection"></param>
        /// <param name="updatePackage"></param>
        /// <param name="updateProgressReporter"></param>
        /// <param name="requestOperationAgent"></param>
        /// <param name="packageWriterFactory"></param>
        /// <param name="afsDirectoryAndPathCompatibility"></param>
        /// <param name="logicalParameterAccessConfiguration"></param>
        /// <param name="sourceDeviceAndTargetPackageScriptCapabilityIntersection"></param>
        /// <param name="productUpdateDataProvider"></param>
        /// <param name="logger"></param>
        /// <param name="delayService"></param>
        /// <param name="allowChainingWriteParcelCommands"></param>
        /// <param name="optionalConfiguration"></param>
        /// <param name="directoryService"></param>
        /// <param name="scriptDataGeneratorFactoryOverride">This is an interface test hook and should not be used in consuming code.</param>
        public DeviceFirmwareUpdateAgent(IDeviceConnection deviceConnection,
            IDeviceFirmwareUpdatePackage updatePackage,
            IDeviceFirmwareUpdateProgressReporter updateProgressReporter,
            IDeviceFirmwareUpdateRequestOperationAgent requestOperationAgent,
            IPackageWriterFactory packageWriterFactory,
            IUpdatePathAfsCompatibility afsDirectoryAndPathCompatibility,
            ILogicalParameterAccessAndConfiguration logicalParameterAccessConfiguration,
            IReadOnlyCollection<DfuGetScriptCapabilities> sourceDeviceAndTargetPackageScriptCapabilityIntersection,
            IProductUpdateDataProvider productUpdateDataProvider,
            ICategorizedLogger logger,
            IDelayService delayService = null,
            bool allowChainingWriteParcelCommands = true,
            DeviceFirmwareUpdateConfiguration optionalConfiguration = null,
            IDirectoryService directoryService = null,
            IParameterScriptPackageDataGeneratorFactory scriptDataGeneratorFactoryOverride = null)
        {
            // The connection is only kept if it is a BLE connection, but a null connection is
            // still rejected up front.
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            
            UpdatePackage = updatePackage.ThrowIfNull(nameof(updatePackage));
            _updateProgressReporter = updateProgressReporter.ThrowIfNull(nameof(updateProgressReporter));
            _requestOperationAgent = requestOperationAgent.ThrowIfNull(nameof(requestOperationAgent));
            _packageWriterFactory = packageWriterFactory.ThrowIfNull(nameof(packageWriterFactory));
            _logicalParameterAccessAndConfiguration = logicalParameterAccessConfiguration.ThrowIfNull(nameof(logicalParameterAccessConfiguration));
            // An empty capability intersection is rejected here, not later when a script is
            // generated.
            SourceDeviceAndTargetPackageCommonScriptCapabilities = sourceDeviceAndTargetPackageScriptCapabilityIntersection.ThrowIfNullOrEmpty(nameof(sourceDeviceAndTargetPackageScriptCapabilityIntersection));

            _productUpdateDataProvider = productUpdateDataProvider.ThrowIfNull(nameof(productUpdateDataProvider));
            _logger = logger.ThrowIfNull(nameof(logger));
            // Exposed as a public property and also used to supply the source device's AFS file
            // directory to script generation.
            UpdatePathAfsMetadata = afsDirectoryAndPathCompatibility.ThrowIfNull(nameof(UpdatePathAfsMetadata));

            // Created once per agent. When no delay service is given, null is handed to the
            // factory.
            _applicationPackageParcelWriter = packageWriterFactory.GetApplicationPackageWriter(delayService);
            // Every status change from the request agent is relayed to the progress reporter until
            // Dispose removes this handler.
            _requestOperationAgent.AgentStatusChanged += DeviceFirmwareUpdateAgentStatusChanged;

            // Only BLE connections subscribe to disconnects. With any other connection type, the
            // script flag is never cleared by a disconnect.
            if (deviceConnection is IBleDeviceConnection bleDeviceConnection)
            {
                _bleDeviceConnection = bleDeviceConnection;
                _bleDeviceConnection.Disconnected += DeviceDisconnected;
            }

            // Applied at every transfer call; it overrides the per-call chain count rather than
            // replacing the count in place.
            _allowChainingWriteParcelCommands = allowChainingWriteParcelCommands;

            _optionalConfiguration = optionalConfiguration;
            _directoryService = directoryService;
            // Tests can inject a factory. Otherwise a default factory is built from the logger and
            // the possibly null directory service.
            _scriptGeneratorFactory = scriptDataGeneratorFactoryOverride ?? new ParameterScriptPackageDataGeneratorFactory(_logger, _directoryService);

            var parameterInterfaceFactory = new LogicalParameterDefinitionAndInstantiationFactory(
                _logicalParameterAccessAndConfiguration.Configuration.FirmwareMetadataProvider,
                _logger);
        }

        /// <summary>
        /// Indicates that the package writer is showing that the package has been copied.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReadIsApplicationPackageTransferCompleteAsync(CancellationToken cancellationToken = default)
        {
            // Serializes with transfers, so the answer reflects the writer after any in-flight
            // transfer call has returned.
            using (await _apiLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                return await _applicationPackageParcelWriter.ReadIsPackageTransferCompleteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Transfers the application package to the device by writing parcels.
        /// </summary>
        /// <returns></returns>
        public async Task TransferApplicationPackageAsync(CancellationToken cancellationToken = default,
                                                          bool restartDownload = false,
                                                          TimeSpan? delayBetweenWriteParcelCommands = default,
                                                          bool useAsyncParcelWriteIfAvailable = false,
                                                          int maximumCountOfParcelsToChain = 16,
                                                          PackageParcelizationConfiguration packageTransferSettings = null)
        {

            // Clamping happens before the lock and before the disposed check, so the log line
            // shows the effective value. For example, a request of 20 is logged and used as 16.
            maximumCountOfParcelsToChain = GetValidDfuWriteParcelChainCountAndWarnIfRequestedValueIsOutOfRange(maximumCountOfParcelsToChain, _logger);
            _logger.Info($"{nameof(TransferApplicationPackageAsync)} called, {nameof(restartDownload)}: {restartDownload}, {nameof(delayBetweenWriteParcelCommands)}: {delayBetweenWriteParcelCommands}, {nameof(useAsyncParcelWriteIfAvailable)}: {useAsyncParcelWriteIfAvailable}, {nameof(maximumCountOfParcelsToChain)}: {maximumCountOfParcelsToChain}, token cancelled: {cancellationToken.IsCancellationRequested}.");

            // The lock also keeps a disconnect or Dispose from interleaving with the transfer.
            using (await _apiLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DeviceFirmwareUpdateAgent));
                }

                // Enter transfer process:
                _parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection = false;

                // The same writer instance is reused across calls, which lets a later call resume
                // unless restartDownload asks the writer to start over.
                await _applicationPackageParcelWriter.TransferPackageAsync(useAsyncParcelWriteIfAvailable,
                                                                           cancellationToken,
                                                                           restartPackageTransfer: restartDownload,
                                                                           delayBetweenWriteParcelCommands:  delayBetweenWriteParcelCommands,
                                                                           maximumCountOfParcelsToChain: _allowChainingWriteParcelCommands ? maximumCountOfParcelsToChain : 1,
                                                                           packageConfiguration: packageTransferSettings)
                                                                               .ConfigureAwait(false);
            }
        }


        /// <summary>
        ///     Transfers a parameter script generated by the provided generator to the device.
        ///
        ///     This is typically called after the application package has been transferred and before the
        ///     image switch is started.
        /// </summary>
        /// <param name="deviceFirmwareUpdateScriptGenerator">
        ///     The ParameterScriptPackageDataGenerator object to use in generating
        ///     the script package to be sent to the device.
        /// 
        /// </param>
        /// <returns></returns>
        public async Task TransferParameterScriptAndCompleteImageTransferAsync(IParameterScriptPackageDataGenerator deviceFirmwareUpdateScriptGenerator = null,
                                                                                   CancellationToken cancellationToken = default,
                                                                                   int maximumCountOfParcelsToChain = 16)
        {
            // The count is clamped into the range 0 to 16 before use; see
            // GetValidDfuWriteParcelChainCountAndWarnIfRequestedValueIsOutOfRange.
            maximumCountOfParcelsToChain = GetValidDfuWriteParcelChainCountAndWarnIfRequestedValueIsOutOfRange(maximumCountOfParcelsToChain, _logger);
            _logger.Info($"{nameof(TransferParameterScriptAndCompleteImageTransferAsync)} called, {nameof(deviceFirmwareUpdateScriptGenerator)} : {deviceFirmwareUpdateScriptGenerator}, {nameof(maximumCountOfParcelsToChain)}:{maximumCountOfParcelsToChain}, token cancelled: {cancellationToken.IsCancellationRequested}.");

            using (await _apiLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DeviceFirmwareUpdateAgent));
                }

                // This pattern only passes for a non-null generator; a null generator skips
                // straight to the transfer helper.
                if (deviceFirmwareUpdateScriptGenerator is IParameterScriptPackageDataGenerator scriptGenerator)
                {
                    // The `is true` comparison treats a missing configuration, or a null or false
                    // setting, alike. Only an explicit true runs the generator call first, and
                    // that call is awaited before the transfer starts.
                    if (_optionalConfiguration?.AlwaysGenerateParameterScriptPackageData is true)
                    {
                        await scriptGenerator.GetParameterScriptPackageDataAsync(false).ConfigureAwait(false);
                    }
                }

                // When a null generator is passed, it is still handed to the script writer factory
                // as is.
                await CreateScriptParcelWriterAndTransmitScriptAsync(deviceFirmwareUpdateScriptGenerator, cancellationToken, maximumCountOfParcelsToChain).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends caller-supplied script bytes as a single script element. The bytes are normalized
        /// first, so that they end with the end-of-script opcode, before the same transfer helper
        /// is used.
        /// </summary>
        public async Task TransferArbitraryParameterScriptDataAndCompleteImageTransferAsync(IReadOnlyList<byte> parameterScriptPackageDataBytes,
                                                                                                CancellationToken cancellationToken = default,
                                                                                                int maximumCountOfParcelsToChain = 16)
        {
            parameterScriptPackageDataBytes.ThrowIfNull(nameof(parameterScriptPackageDataBytes));
            // Both an empty list and a list whose last byte is not the end opcode take this
            // branch. For example, [A, B] becomes [A, B, End], and an empty list becomes [End].
            if (parameterScriptPackageDataBytes.Count < 1 || parameterScriptPackageDataBytes[parameterScriptPackageDataBytes.Count-1] != (byte)DfuGetScriptOpcodes.ScriptEndV1)
            {
                _logger.Info($"The arbitrary bytes provided to {nameof(TransferArbitraryParameterScriptDataAndCompleteImageTransferAsync)} don't have " +
                    $"an EndScript opcode as the documentation requests. One will be added.");

                // The caller's list is copied rather than modified, so the caller's own collection
                // is left unchanged.
                var createEndScriptWithStuffAlreadyIn = new List<byte>(parameterScriptPackageDataBytes.Count + 1);
                createEndScriptWithStuffAlreadyIn.AddRange(parameterScriptPackageDataBytes);
                createEndScriptWithStuffAlreadyIn.Add((byte)DfuGetScriptOpcodes.ScriptEndV1);

                parameterScriptPackageDataBytes = createEndScriptWithStuffAlreadyIn;
            }

            // An unknown first opcode is only logged, never rejected; the bytes are still sent.
            if (!Enum.IsDefined(typeof(DfuGetScriptOpcodes), parameterScriptPackageDataBytes[0]))
            {
                _logger.Info($"The calling application provided a parameter script starting with " +
                    $"an unknown DFU script opcode {parameterScriptPackageDataBytes[0]}");
            }

            // After the append above the list holds at least one byte, so index 0 exists even for
            // an empty input.
            var opcode = (DfuGetScriptOpcodes)parameterScriptPackageDataBytes[0];
            // The element gets the opcode and also the full array, including that first byte, as
            // its data.
            var withRemainingArgs = parameterScriptPackageDataBytes.ToArray();
            var arbitraryScript = new ArbitraryParameterScriptOpcodeAndDataScriptElement(opcode, withRemainingArgs);

            // Validation and the byte handling above run before the lock, so a bad argument throws
            // without waiting for other operations.
            maximumCountOfParcelsToChain = GetValidDfuWriteParcelChainCountAndWarnIfRequestedValueIsOutOfRange(maximumCountOfParcelsToChain, _logger);
            _logger.Info($"{nameof(TransferParameterScriptAndCompleteImageTransferAsync)} called, {nameof(parameterScriptPackageDataBytes)} : {parameterScriptPackageDataBytes.ToHexString(" ")}, {nameof(maximumCountOfParcelsToChain)}:{maximumCountOfParcelsToChain}, token cancelled: {cancellationToken.IsCancellationRequested}.");

            using (await _apiLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DeviceFirmwareUpdateAgent));
                }

                // The single element is wrapped in a generator so that it takes the same writer
                // path as generated scripts.
                await CreateScriptParcelWriterAndTransmitScriptAsync(new ArbitraryScriptElementCollectionScriptDataGenerator(new[] { arbitraryScript }), cancellationToken, maximumCountOfParcelsToChain).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Generates a parameter script that sets the given target values and transfers it to the device.
        /// </summary>
        /// <param name="targetParameterValues">The parameter values to apply to the target image.</param>
        /// <param name="parameterPreservationSet">The optional set of logical entities to preserve.</param>
        /// <returns></returns>
        public async Task SetSpecificTargetImageValuesAndCompleteImageTransferAsync(DigitalInstrumentValues targetParameterValues,
                                                                                        ILogicalEntityPreservationSet parameterPreservationSet = null,
                                                                                        CancellationToken cancellationToken = default,
                                                                                        int maximumCountOfParcelsToChain = 16)
        {
            
            // The count is clamped to the range 0 to 16 before use, as in the other transfer
            // methods.
            maximumCountOfParcelsToChain = GetValidDfuWriteParcelChainCountAndWarnIfRequestedValueIsOutOfRange(maximumCountOfParcelsToChain, _logger);
            _logger.Info($"{nameof(TransferParameterScriptAndCompleteImageTransferAsync)} called, {nameof(targetParameterValues)} : {targetParameterValues}, {nameof(maximumCountOfParcelsToChain)}:{maximumCountOfParcelsToChain}, token cancelled: {cancellationToken.IsCancellationRequested}.");

            using (await _apiLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DeviceFirmwareUpdateAgent));
                }

                // Built per call, so each call resolves definitions from the current
                // configuration's metadata provider.
                var parameterInterfaceFactory = new LogicalParameterDefinitionAndInstantiationFactory(
                                                        _logicalParameterAccessAndConfiguration.Configuration.FirmwareMetadataProvider,
                                                        _logger);

                // The source side uses the interface version from the device's configuration, and
                // the target side uses the version declared by the update package. The two can
                // differ, which is why a migration is supplied below.
                var sourceDeviceLpa = parameterInterfaceFactory.GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(_logicalParameterAccessAndConfiguration.Configuration.LogicalParameterInterfaceVersion);
                var targetDeviceLpa = parameterInterfaceFactory.GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(UpdatePackage.LogicalParameterInterfaceVersion);

                // Elements are limited to the capabilities common to the device and the package,
                // as given to the constructor.
                var parameterScriptElementFactory = new ParameterScriptElementFactory(SourceDeviceAndTargetPackageCommonScriptCapabilities, sourceDeviceLpa, targetDeviceLpa, _logger);

                // The strategy starts from firmware defaults and overrides them with the caller's
                // values, after migration between the source and target interface versions.
                var readAndWriteParameterStrategy  = new GetFirmwareDefaultsWithOptionalOverridesParameterSet(
                        new MultiToneParameterMigration(sourceDeviceLpa, targetDeviceLpa, _logger),
                        _logicalParameterAccessAndConfiguration.Configuration.LogicalParameterInterfaceVersion,
                        UpdatePackage.LogicalParameterInterfaceVersion,
                        _logger,
                        targetParameterValues);

                // Goes through the possibly overridden factory, so tests can substitute the
                // generator while the transfer path stays the real one.
                var generator = _scriptGeneratorFactory.GetParameterScriptPackageDataGenerator(
                    readAndWriteParameterStrategy,
                    _logicalParameterAccessAndConfiguration,
                    UpdatePackage.FirmwareVersion,
                    _productUpdateDataProvider,
                    parameterScriptElementFactory,
                    UpdatePathAfsMetadata.SourceDeviceAfsFileDirectory,
                    sourceDeviceLpa,
                    targetDeviceLpa,
                    parameterPreservationSet,
                    _optionalConfiguration);

                await CreateScriptParcelWriterAndTransmitScriptAsync(generator, cancellationToken, maximumCountOfParcelsToChain).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The single transfer path for all script variants. It is called with the lock already
        /// held and must not take the lock itself.
        /// </summary>
        private async Task CreateScriptParcelWriterAndTransmitScriptAsync(IParameterScriptPackageDataGenerator scriptPackageDataGenerator,
            CancellationToken cancellationToken, int maximumCountOfParcelsToChain)
        {
            // Cleared first, so that a failed or cancelled transfer leaves the switch blocked,
            // even if an earlier script had succeeded.
            _parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection = false;
            // A new writer is made per script transfer, unlike the cached application writer, so
            // no script transfer state carries over between calls.
            var currentProtocolScriptParcelWriter = _packageWriterFactory.GetParameterScriptPackageWriter(scriptPackageDataGenerator);

            // The false argument is passed where the application transfer passes
            // useAsyncParcelWriteIfAvailable, and here nothing else selects it.
            await currentProtocolScriptParcelWriter.TransferPackageAsync(false,
                cancellationToken,
                maximumCountOfParcelsToChain: _allowChainingWriteParcelCommands ? maximumCountOfParcelsToChain : 1)
                .ConfigureAwait(false);

            // The start image switch uses this flag to indicate that a) a script package was
            // successfully transferred and b) from this instance.
            _parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection = true;
        }

        /// <summary>
        /// Accepts values from 0 to 16 inclusive and returns them unchanged. Anything else is
        /// logged and replaced by 16: for example, -1 gives 16, 16 stays 16, and 17 gives 16.
        /// </summary>
        private static int GetValidDfuWriteParcelChainCountAndWarnIfRequestedValueIsOutOfRange(int requestedMaxDfuWriteParcelChainCount, ICategorizedLogger logger)
        {
            if ((requestedMaxDfuWriteParcelChainCount < 0) || (requestedMaxDfuWriteParcelChainCount > 16))
            {
                logger.Warn($"An invalid maximum count of parcels to chain, {requestedMaxDfuWriteParcelChainCount} was specified. Defaulting to 16.");
                return 16;
            }

            return requestedMaxDfuWriteParcelChainCount;
        }

        /// <summary>
        /// Takes no cancellation token, so waiting for the lock and for the target state cannot be
        /// cancelled from here.
        /// </summary>
        public async Task StartImageSwitchAfterParameterScriptPackageValidatedAsync()
        {
            _logger.Info($"{nameof(StartImageSwitchAfterParameterScriptPackageValidatedAsync)} called.");
            using (await _apiLock.LockAsync().ConfigureAwait(false))
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DeviceFirmwareUpdateAgent));
                }

                // Blocks the switch unless a script transfer from this instance succeeded after
                // the last application transfer, switch attempt or BLE disconnect.
                if (!_parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection)
                {
                    _logger.Info("A parameter script package needs to be transferred and validated before the image switch can start.");
                    throw new InvalidOperationException("A parameter script package needs to be transferred and validated before the image switch can start.");
                }

                _logger.Info(
                    $"Attempting to command device to begin the update operation and switch to target image for package ID: {UpdatePackage.PackageIdentifier:X}.");

                try
                {
                    // The request waits for the device to reach the
                    // ReconnectingTarget state, where the switched-to target image awaits its
                    // confirmation.
                    await _requestOperationAgent.RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.UpdateFirmware,
                        DfuStatesV1.ReconnectingTarget).ConfigureAwait(false);
                }
                finally
                {
                    // A new parameter script package is required before another image switch.
                    _parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection = false;
                }

                _logger.Info("Device has begun the update process.");
            }
        }

        /// <inheritdoc />
        public Task ConfirmTargetImageAsync(IProtocol newTargetVersionProtocol, FirmwareVersion targetFirmwareVersion)
        {
            newTargetVersionProtocol.ThrowIfNull(nameof(newTargetVersionProtocol));

            // A protocol without the confirmation component leads to a logged error and an
            // InvalidOperationException, not a null dereference.
            if (newTargetVersionProtocol.GetComponent<IDeviceFirmwareUpdateImageConfirmation>() is IDeviceFirmwareUpdateImageConfirmation 
                confirmationComponentForSelectedProtocol)
            {
                return confirmationComponentForSelectedProtocol.ConfirmTargetImageAsync(newTargetVersionProtocol, targetFirmwareVersion);
            }

            var message = $"The protocol provided to {nameof(ConfirmTargetImageAsync)} does not contain a component of the required type {nameof(IDeviceFirmwareUpdateImageConfirmation)}.";
            _logger.Error(message);

            throw new InvalidOperationException(message);
        }

        /// <inheritdoc />
        public Task ConfirmPairedTargetImagesAsync(IProtocol deviceOneTargetVersionProtocol, IProtocol deviceTwoTargetVersionProtocol, FirmwareVersion targetFirmwareVersion)
        {
            deviceOneTargetVersionProtocol.ThrowIfNull(nameof(deviceOneTargetVersionProtocol));

            if (deviceOneTargetVersionProtocol.GetComponent<IDeviceFirmwareUpdateImageConfirmation>() is IDeviceFirmwareUpdateImageConfirmation 
                confirmationComponentForSelectedProtocol)
            {
                return confirmationComponentForSelectedProtocol.ConfirmPairedTargetImagesAsync(deviceOneTargetVersionProtocol, deviceTwoTargetVersionProtocol, targetFirmwareVersion);
            }

            var message = $"The protocol deviceOneTargetVersionProtocol provided to {nameof(ConfirmPairedTargetImagesAsync)} does not contain a component of the required type {nameof(IDeviceFirmwareUpdateImageConfirmation)}.";
            _logger.Error(message);

            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Forwards the state, error and request-in-progress fields of each status response to the
        /// reporter.
        /// </summary>
        private void DeviceFirmwareUpdateAgentStatusChanged(object sender, IDfuGetStatusV1aResponse agentStatus) =>
            _updateProgressReporter.ReportFirmwareUpdateProgressChangedAsync(agentStatus.State, agentStatus.Error, agentStatus.RequestInProgress);

        /// <summary>
        /// Runs on the connection's event thread and blocks on the lock until any in-flight guarded
        /// call has finished, so the flag is never cleared in the middle of a transfer or switch.
        /// </summary>
        private void DeviceDisconnected(object sender, EventArgs a)
        {
            using (_apiLock.Lock())
            {
                if (_disposed)
                {
                    return;
                }

                _parameterScriptPackageTransferredAndValidatedFromThisInstanceSinceLastConnection = false;
            }
        }

        /// <summary>
        /// Takes the same lock, so disposal waits for in-flight operations and runs only once. With
        /// disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            using (_apiLock.Lock())
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        _logger.Debug(() => "Disposing IDeviceFirmwareUpdateAgent");

                        // Each disposal is wrapped so that one failure is logged and does not stop
                        // the remaining teardown steps.
                        DisposeAndLogExceptions(_updateProgressReporter, _logger);

                        _requestOperationAgent.AgentStatusChanged -= DeviceFirmwareUpdateAgentStatusChanged;

                        // Null when the connection was not BLE, in which case there is no handler
                        // to remove.
                        if (_bleDeviceConnection != null)
                        {
                            _bleDeviceConnection.Disconnected -= DeviceDisconnected;
                        }

                        // The request agent is disposed only after the status handler has been
                        // removed, so it cannot call back into this agent during its own disposal.
                        DisposeAndLogExceptions(_requestOperationAgent, _logger);
                    }

                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Calls Dispose(true), which disposes the injected progress reporter and request agent, so
        /// callers must not keep using those objects afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A null argument is skipped. Any exception from Dispose is logged with the object's
        /// string form and swallowed.
        /// </summary>
        private static void DisposeAndLogExceptions(IDisposable disposable, ICategorizedLogger logger)
        {
            try
            {
                disposable?.Dispose();
            }
            catch (Exception e)
            {
                logger.Error($"Caught exception attempting to dispose {disposable}", e);
            }
        }
    }
}
