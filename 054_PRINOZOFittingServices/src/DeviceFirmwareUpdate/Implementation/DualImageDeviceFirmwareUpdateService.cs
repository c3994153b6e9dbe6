/*
 * Wraps a device firmware update agent to run a dual-image firmware update of one hearing aid, or
 * of a pair, from application package transfer through parameter script transfer, image switch and
 * confirmation. Image transfer, image switch, confirmation and completion checks go straight to
 * the agent. This class builds the parameter script generator from the device's live values, its
 * marketed configuration, a preservation set and optional path-specific overrides. The same
 * components also produce a preview of the parameter values the target firmware is expected to
 * hold. Script building and transfer share one asynchronous lock per instance, so a snapshot and a
 * transfer on the same service never build their components at the same time. The public methods
 * follow the update's steps: package transfer, script transfer and validation, image switch, then
 * confirmation of the new image.
 */
namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Implementation
{
    using Common.ComponentFramework.Data;
    using Common.ComponentFramework.Utils;
    using Common.Definition.FirmwareStructures;
    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters.LogicalModel.Entity;
    using Common.Parameters.Translators.ToneStructure;
    using Common.Serialization;
    using Fitting.HearingAid;
    using FCP.FirmwareServices.DeviceFirmwareUpdate;
    using FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
    using FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
    using FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
    using FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
    using FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
    using FCP.Parameters.Interfaces;
    using FCP.Parameters.LogicalAccess;
    using FCP.Protocols;
    using FCP.Protocols.Piccolo;
    using FCP.Protocols.Piccolo.Generated;
    using TeldeLia.DataAccess;
    using TeldeLia.Definition.ProductStructures;
    using CalteVo.FirmwareServices.HearingAidConfiguration;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using VirtualFitting.Features.FittingConfiguration;
    using Nito.AsyncEx;
    using PRINOZO.Common.Logging;
    using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet;
    using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.Strategies;
    using PRINOZO.TeldeLia.DataAccess.SQLite;
    using FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;

    /// <summary>
    /// Provides the means to complete a BiCore dual image class 1 device firmware update.
    /// </summary>
    /// <remarks>A facade over <see cref="IDeviceFirmwareUpdateAgent"/> protocol presentation with a high-level update API.</remarks>
    public class DualImageDeviceFirmwareUpdateService : IDeviceFirmwareUpdateService, IDisposable, IDeviceFirmwareUpdateImageConfirmation
    {
        /// <summary>
        /// The agent that performs the protocol-level steps. UpdatePackage, the progress event,
        /// transfers, image switch and confirmation are forwarded to it, and Dispose disposes it
        /// when it implements IDisposable.
        /// </summary>
        private readonly IDeviceFirmwareUpdateAgent _deviceFirmwareUpdateAgent;
        /// <summary>
        /// Script capabilities shared by the source device and the target package, taken from the
        /// agent at construction; they seed the default parameter script element factory.
        /// </summary>
        private readonly IReadOnlyCollection<DfuGetScriptCapabilities> _scriptCapabilities;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Falls back to the shared ApplicationCache.Common instance; used when the source marketed
        /// configuration is resolved from the device's configuration key.
        /// </summary>
        private readonly IApplicationCache _applicationCache;
        /// <summary>
        /// Logical parameter metadata of the target firmware, used by the element factory, the
        /// migration strategy and the multi-tone conversion of the snapshot.
        /// </summary>
        private readonly ILogicalParameterDefinitionAndInstantiation _targetLogicalMetadata;
        /// <summary>
        /// Metadata of the firmware now on the device; its definition also seeds the preserve-all
        /// preservation set.
        /// </summary>
        private readonly ILogicalParameterDefinitionAndInstantiation _sourceLogicalMetadata;
        private readonly ILogicalParameterAccessAndConfiguration _logicalParameterAccessAndConfiguration;
        /// <summary>
        /// Configuration version of the source image; it goes into the source side of the migration
        /// inputs and into the path-specific overrides lookup.
        /// </summary>
        private readonly FirmwareConfigurationVersion _sourceFirmwareConfigurationVersion;
        /// <summary>
        /// Optional settings where null means defaults. When set, its preserve-all flag replaces
        /// the preservation targets, and the object is logged at each transfer entry point and
        /// handed to the script generator.
        /// </summary>
        private readonly DeviceFirmwareUpdateConfiguration _optionalConfiguration;
        private readonly FirmwareVersion _sourceFirmwareVersion;
        /// <summary>
        /// Holds the override when one is given, otherwise a ParameterScriptElementFactory built in
        /// the constructor.
        /// </summary>
        private readonly IParameterScriptElementFactory _parameterScriptElementFactory;
        /// <summary>
        /// Supplies the data access whose repositories (configuration, product update data,
        /// parameter sets) are looked up on every script build.
        /// </summary>
        private readonly HearingAidControllerCreationData _hearingAidControllerCreationData;
        private readonly IDirectoryService _directoryService;
        /// <summary>
        /// Serializes script component creation and transfer within this instance. Because it is an
        /// instance field, it does not hold back the other service's work in a paired update.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _parameterScriptGenerationLock = new Nito.AsyncEx.AsyncLock();

        private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;
        /// <summary>
        /// Optional; when null, a SimulatedHearingAidControllerFactoryWithCreationData is created
        /// on each script build.
        /// </summary>
        private readonly ISimulatedHearingAidControllerFactory _simulatedHearingAidControllerFactory;
        private readonly bool _isPcFittingSessionType;
        /// <summary>
        /// Holds a value after construction whenever one is passed, and otherwise holds a
        /// MarketedHearingAidConfigurationOverridesFactory built in the constructor.
        /// </summary>
        private readonly IUpgradePathSpecificOverridesFactory _pathSpecificOverridesFactory;
        private readonly IParameterScriptPackageDataGeneratorFactory _scriptGeneratorFactory;
        private readonly IFittingConfigurationFeature _sourceDeviceFittingConfigurationFeature;
        private readonly IMarketedHearingAidConfigurationFactory _marketedHearingAidConfigurationFactory;
        /// <summary>
        /// Set once Dispose has run, so later calls do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets or sets the device firmware update image transfer state.
        /// </summary>
        /// <remarks>May also be an Apply Patch state to prepare the device for image verification.</remarks>
        public IDeviceFirmwareUpdatePackage UpdatePackage => _deviceFirmwareUpdateAgent.UpdatePackage;


        /// <summary>
        /// An event to notify of changes in firmware update progress.
        /// </summary>
        /// <remarks>Raised when an update completes or fails.</remarks>
        public event EventHandler<DeviceFirmwareUpdateImageTransferStatus> FirmwareUpdateProgressChanged
        {
            // Subscriptions go straight to the agent's event, so this class keeps no handler list
            // and the handlers stay attached to the agent rather than to this wrapper.
            add => _deviceFirmwareUpdateAgent.FirmwareUpdateProgressChanged += value;
            remove => _deviceFirmwareUpdateAgent.FirmwareUpdateProgressChanged -= value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualImageDeviceFirmwareUpdateService"/> class.
        /// </summary>
        public DualImageDeviceFirmwareUpdateService(HearingAidControllerCreationData hearingAidControllerCreationData, IHearingAidConfigurationAccess hearingAidConfigurationAccess,
            ILogicalParameterAccessAndConfiguration logicalParameterAccessAndConfiguration,
            ILogicalParameterDefinitionAndInstantiation targetLogicalMetadata,
            ILogicalParameterDefinitionAndInstantiation sourceLogicalMetadata,
            IDeviceFirmwareUpdateAgent updateAgent, FirmwareConfigurationVersion sourceFirmwareConfigurationVersion,
            FirmwareVersion sourceFirmwareVersion, IFittingConfigurationFeature sourceDeviceFittingConfigurationFeature,
            ICategorizedLogger logger,
            DeviceFirmwareUpdateConfiguration configuration = null,
            IParameterScriptElementFactory parameterScriptElementFactoryOverride = null,
            IDirectoryService directoryServiceOverride = null,
            IApplicationCache applicationCacheOverride = null,
            ISimulatedHearingAidControllerFactory simulatedHearingAidControllerFactoryOverride = null,
            IMarketedHearingAidConfigurationFactory marketedHearingAidConfigurationFactoryOverride = null,
            IParameterScriptPackageDataGeneratorFactory scriptPackageGeneratorFactoryOverride = null,
            bool isPcFittingSessionType = false,
            IUpgradePathSpecificOverridesFactory pathSpecificOverridesFactory = null)
        {
            // Each required argument is checked with ThrowIfNull as it is stored. Optional
            // overrides fall back to shared Common instances or to objects built further down.
            _hearingAidControllerCreationData = hearingAidControllerCreationData.ThrowIfNull(nameof(hearingAidControllerCreationData));
            _hearingAidConfigurationAccess = hearingAidConfigurationAccess.ThrowIfNull(nameof(hearingAidConfigurationAccess));
            _logicalParameterAccessAndConfiguration = logicalParameterAccessAndConfiguration.ThrowIfNull(nameof(logicalParameterAccessAndConfiguration));
            _deviceFirmwareUpdateAgent = updateAgent.ThrowIfNull(nameof(updateAgent));
            // The agent's common capabilities are checked with ThrowIfNullOrEmpty but reported
            // under the updateAgent name, since they come from the agent.
            _scriptCapabilities = updateAgent.SourceDeviceAndTargetPackageCommonScriptCapabilities.ThrowIfNullOrEmpty(nameof(updateAgent));
            _logger = logger.ThrowIfNull(nameof(logger));
            _sourceFirmwareConfigurationVersion = sourceFirmwareConfigurationVersion.ThrowIfNull(nameof(sourceFirmwareConfigurationVersion));
            _sourceFirmwareVersion = sourceFirmwareVersion.ThrowIfNull(nameof(sourceFirmwareVersion));
            _sourceDeviceFittingConfigurationFeature = sourceDeviceFittingConfigurationFeature.ThrowIfNull(nameof(sourceDeviceFittingConfigurationFeature));
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _parameterScriptElementFactory = parameterScriptElementFactoryOverride;
            _targetLogicalMetadata = targetLogicalMetadata.ThrowIfNull(nameof(targetLogicalMetadata));
            _sourceLogicalMetadata = sourceLogicalMetadata.ThrowIfNull(nameof(sourceLogicalMetadata));
            _marketedHearingAidConfigurationFactory = marketedHearingAidConfigurationFactoryOverride ?? MarketedHearingAidConfigurationFactory.Common;
            // The default factory reads _scriptCapabilities and both metadata fields, so this step
            // has to stay below the lines that assign them.
            if (_parameterScriptElementFactory == null)
                _parameterScriptElementFactory = new ParameterScriptElementFactory(_scriptCapabilities.AsReadOnlyCollection(), _sourceLogicalMetadata, _targetLogicalMetadata, _logger);
            _optionalConfiguration = configuration;
            _directoryService = directoryServiceOverride ?? DirectoryService.Common;
            _simulatedHearingAidControllerFactory = simulatedHearingAidControllerFactoryOverride;
            _isPcFittingSessionType = isPcFittingSessionType;
            _pathSpecificOverridesFactory = pathSpecificOverridesFactory;
            // The default overrides factory reads UpdatePackage, which comes from the agent, and
            // uses the logger and the source fitting feature. This block therefore relies on those
            // fields being assigned above it.
            if (_pathSpecificOverridesFactory == null)
            {
                // Repositories are resolved from the creation data's data access at construction
                // time.
                var instrumentConfigurationProvider = _hearingAidControllerCreationData.DataAccess.GetRepository<IInstrumentConfigurationProvider>();
                var productUpdateDataProvider = _hearingAidControllerCreationData.DataAccess.GetRepository<IProductUpdateDataProvider>();
                var hearingAidFeatureDataProvider = _hearingAidControllerCreationData.DataAccess.GetRepository<VirtualFitting.DataAccess.IHearingAidFeatureDataProvider>();
                _pathSpecificOverridesFactory = new MarketedHearingAidConfigurationOverridesFactory(instrumentConfigurationProvider, hearingAidFeatureDataProvider, _sourceDeviceFittingConfigurationFeature, UpdatePackage.FirmwareConfigurationVersion, _logger);
            }
            // Falls back to a generator factory built from the logger and the directory service
            // chosen above.
            _scriptGeneratorFactory = scriptPackageGeneratorFactoryOverride ?? new ParameterScriptPackageDataGeneratorFactory(_logger, _directoryService);
        }

        /// <summary>
		/// Overwrites the existing transferred device application code and configuration package with an updated set of matching data as determined by the underlying <see cref="UpdatePackage"/>.
		/// This method may delay for up to 20 seconds in the case where one or more device AFS files have been invalidated and/or removed or overwritten.
		/// </summary>
		/// <param name="cancellationToken">The notification of cancellation.</param>
		/// <param name="restartDownload">Indicates whether to restart the operation from the first image address.</param>
		/// <param name="delayBetweenWriteParcelCommands">Optional time to wait between each DfuWriteParcel command.</param>
		/// <param name="useAsyncParcelWriteIfAvailable">True to execute DfuWriteParcelAsync.DfuWriteParcelAsync is called and supported by the device; otherwise false.</param>
		/// <param name="maximumCountOfParcelsToChain">Maximum number of chained parcels to use in the wire protocol.</param>
		/// <param name="packageTransferSettings">Settings consumed by this service to customize the maximum parcel size written to the device during a parameter script image transfer in process.</param>
		/// <returns>A value task that represents the asynchronous operation.</returns>
		public Task TransferApplicationPackageAsync(CancellationToken cancellationToken = default, bool restartDownload = false, TimeSpan? delayBetweenWriteParcelCommands = null, bool useAsyncParcelWriteIfAvailable = false, int maximumCountOfParcelsToChain = 16, PackageParcelizationConfiguration packageTransferSettings = null)
        {
            // Only logs the configuration and then hands every argument to the agent unchanged;
            // the returned task is the agent's own task.
            LogDfuConfigurationOptionsIfNotNull();
            return _deviceFirmwareUpdateAgent.TransferApplicationPackageAsync(cancellationToken, restartDownload, delayBetweenWriteParcelCommands, useAsyncParcelWriteIfAvailable, maximumCountOfParcelsToChain, packageTransferSettings);
        }

        private void LogDfuConfigurationOptionsIfNotNull()
        {
            // Nothing is logged when no configuration was supplied.
            if (_optionalConfiguration != null)
            {
                _logger.Info($"Config options specified for DFU: \t{Environment.NewLine} {_optionalConfiguration.ToString()}");
                // A warning flags that preservation targets will be bypassed. The same flag
                // selects the preserve-all set when the script components are built.
                if (_optionalConfiguration.OverrideMelverexMigrationTargetsAndPreserveAllParameters)
                    _logger.Warn("OverrideMelverexMigrationTargetsAndPreserveAllParameters is True, Melverex preservation targets will NOT be used.");
            }
        }

        /// <summary>
        /// Sets the target image parameters for the device and transfers a parameter script to the device to begin the process of having the target image switch to active.
        /// </summary>
        /// <param name="parameterValueOverrides">An optional collection to map to the logical parameters included in the script to override the implementation's default logic identified by targetVersion.</param>
        /// <param name="cancellationToken">A cancellation token control cooperative cancellation of the transfer operation.</param>
        /// <param name="maximumCountOfParcelsToChain">Optional maximum count of DfuWriteParcel ParcelOperations to use in the wire protocol.</param>
        /// <param name="startUpdateProcessImmediatelyAfterParameterScriptValidated">Optional value indicating whether to automatically start the attempt
        /// to update the the image (if the hearing aid supports automatically swapping immediately after the parameter script is validated), or to wait until
        /// the method <see cref="StartImageSwitchAfterParameterScriptPackageValidatedAsync"/> is called.
        /// </param>
        /// <returns>A value task that represents the asynchronous operation.</returns>
        public async Task SetTargetImageParametersAndSwitchImageAsync(
            DigitalInstrumentValues parameterValueOverrides = null,
            CancellationToken cancellationToken = default,
            int maximumCountOfParcelsToChain = 16,
            bool startUpdateProcessImmediatelyAfterParameterScriptValidated = true)
        {
            _logger.Info($"{nameof(SetTargetImageParametersAndSwitchImageAsync)} called for update package target version {UpdatePackage.FirmwareVersion}, " +
                $"with a maximum count of chained DfuWriteParcel commands of {maximumCountOfParcelsToChain}. " +
                $"Start the image switch after script validation: {startUpdateProcessImmediatelyAfterParameterScriptValidated}.");
            LogDfuConfigurationOptionsIfNotNull();

            // The flag is passed on so that the image switch starts inside the locked transfer
            // only when asked. Otherwise the caller must call
            // StartImageSwitchAfterParameterScriptPackageValidatedAsync later. A failed transfer
            // throws here and skips the log lines below.
            await TransferAndValidateParameterScriptAsync(parameterValueOverrides, cancellationToken, maximumCountOfParcelsToChain, startTheImageSwitchAfterScriptValidation: startUpdateProcessImmediatelyAfterParameterScriptValidated).ConfigureAwait(false);
            // Chooses the log message that matches the flag passed to the transfer.
            if(startUpdateProcessImmediatelyAfterParameterScriptValidated)
                _logger.Info($"The device has started the process to update to {UpdatePackage.FirmwareVersion}");
            else
                _logger.Info($"The parameter script has been transferred and validated, and the aid is" +
                    $" ready to begin the update to {UpdatePackage.FirmwareVersion} when requested.");
        }


        /// <summary>
        /// Sets the target image parameters and transfers a parameter script to both the <paramref name="otherDeviceUpdateService"/> and this service in a coordinated fashion to
        /// start an update concurrently.
        /// </summary>
        public async Task SetPairedTargetImageParametersAndSwitchImagesAsync(IDeviceFirmwareUpdateService otherDeviceUpdateService,
            DigitalInstrumentValues thisDeviceParameterValueOverrides = null,
            DigitalInstrumentValues otherDeviceParameterValueOverrides = null,
            CancellationToken cancellationToken = default, int maximumCountOfParcelsToChain = 16)
        {
            _logger.Info($"{nameof(SetTargetImageParametersAndSwitchImageAsync)} called for update package target version {UpdatePackage.FirmwareVersion}, " +
                $"with a maximum count of chained DfuWriteParcel commands of {maximumCountOfParcelsToChain}.");
            LogDfuConfigurationOptionsIfNotNull();
            // The null check runs after the first log lines, which read only this instance's
            // package.
            otherDeviceUpdateService.ThrowIfNull(nameof(otherDeviceUpdateService));
            // The two halves of a pair must be distinct services; passing this instance would run
            // both transfers through the same agent.
            if (ReferenceEquals(this, otherDeviceUpdateService))
            {
                _logger.Error("The same instance of the fitting service was passed in as otherDeviceUpdateService as the instance the method was invoked on.");
                throw new ArgumentException("The same instance of the fitting service was passed in as otherDeviceUpdateService as the instance the method was invoked on.", nameof(otherDeviceUpdateService));
            }
            // Both aids must target the same firmware version, compared with Equals. A mismatch
            // throws before either transfer starts.
            if (!otherDeviceUpdateService.UpdatePackage.FirmwareVersion.Equals(UpdatePackage.FirmwareVersion))
            {
                _logger.Error($"The first device has a target firmware version of {UpdatePackage.FirmwareVersion}" +
                    $", and the other device has a target version of {otherDeviceUpdateService.UpdatePackage.FirmwareVersion}. Both versions should match.");
                throw new InvalidOperationException($"The first device has a target firmware version of {UpdatePackage.FirmwareVersion}" +
                    $", and the other device has a target version of {otherDeviceUpdateService.UpdatePackage.FirmwareVersion}. Both versions should match.");
            }
            // The other device's transfer is started with its switch flag false, so neither aid
            // starts switching images until both scripts are validated. It starts before this
            // device's transfer, and the two run concurrently.
            var otherTask = otherDeviceUpdateService.SetTargetImageParametersAndSwitchImageAsync(otherDeviceParameterValueOverrides, cancellationToken, maximumCountOfParcelsToChain, false);
            
            // This device's transfer also passes false for the switch, matching the other side.
            var firstTask = TransferAndValidateParameterScriptAsync(thisDeviceParameterValueOverrides, cancellationToken, maximumCountOfParcelsToChain, startTheImageSwitchAfterScriptValidation: false);

            // If either transfer fails, the awaited WhenAll throws and neither image switch below
            // is requested.
            await Task.WhenAll(new[] { firstTask, otherTask }).ConfigureAwait(false);
            _logger.Info($"The parameter script package has been transferred and validated for both aids in the pair updating to {UpdatePackage.FirmwareVersion}. Attempting to start the update process on both sides.");
            // Both starts are issued before either one is awaited, so the two aids begin their
            // switch at about the same time.
            var otherAidStartUpdateTask = otherDeviceUpdateService.StartImageSwitchAfterParameterScriptPackageValidatedAsync();
            var thisDeviceStartUpdateTask = StartImageSwitchAfterParameterScriptPackageValidatedAsync();

            await Task.WhenAll(new[] { otherAidStartUpdateTask, thisDeviceStartUpdateTask }).ConfigureAwait(false);
            _logger.Info($"Both devices have started the process of attempting to update to {UpdatePackage.FirmwareVersion}.");
        }

        /// <summary>
        /// Gets the device's expected target firmware parameter snapshot, after any parameter-level custom overrides are applied.
        /// </summary>
        /// <param name="deviceParameterValueOverrides">An optional collection of parameter values overriding the default migration logic.</param>
        /// <returns>A task that returns the expected parameter values on the target firmware.</returns>
        public async Task<DigitalInstrumentValues> GetSnapshotOfExpectedTargetFirmwareParameterValuesAsync(
            DigitalInstrumentValues deviceParameterValueOverrides)
        {
            // Takes the same lock as the transfer path but without a cancellation token, so a
            // snapshot waits for any script transfer running on this instance.
            using (var scriptLock = await _parameterScriptGenerationLock.LockAsync().ConfigureAwait(false))
            {
                // Only the preservation set and the migration strategy are used here; the
                // generator built with them is discarded.
                var (_, preservationSet, migrationParameterSet) = await CreateAndReturnParameterScriptGeneratorAndComponentsAsync(deviceParameterValueOverrides).ConfigureAwait(false);
                // Reads every available simple parameter from the device. The result supplies both
                // the current parameter set style and the source values given to the migration
                // strategy.
                var currentDeviceValues = await _logicalParameterAccessAndConfiguration.ReadValuesAsync(_logicalParameterAccessAndConfiguration.AvailableSimpleParameterNames, true, true).ConfigureAwait(false);
                // The style is taken from these device values and cast to string.
                var parameterSetStyle = (string)currentDeviceValues[new ParameterIdentifier("System", "ParameterSetStyle")];
                // The strategy may name a different style for the target image. A null or empty
                // override keeps the device's own style, while any other string replaces it.
                var parameterSetStyleOverride = migrationParameterSet.GetTargetImageParameterSetStyleOverrideIfRequired(parameterSetStyle);
                if (!string.IsNullOrEmpty(parameterSetStyleOverride))
                    parameterSetStyle = parameterSetStyleOverride;
                // Target metadata is looked up by the package's logical parameter interface
                // version. It defines which contexts, groups and parameters the loop below visits.
                var logicalParameterMetadata = _logicalParameterAccessAndConfiguration.Configuration.FirmwareMetadataProvider.GetFirmwareMetadata(UpdatePackage.LogicalParameterInterfaceVersion);
                // Target defaults depend on both the target version and the chosen style. A null
                // result throws, because no snapshot can be built without defaults.
                var targetFirmwareDefaults = await _hearingAidControllerCreationData.DataAccess.GetRepository<IProductUpdateDataProvider>()
                    .GetFirmwareDefaultDigitalInstrumentValuesAsync(UpdatePackage.FirmwareVersion, parameterSetStyle, logicalParameterMetadata, _logger).ConfigureAwait(false);
                if (targetFirmwareDefaults == null)
                {
                    _logger.Error($"Could not retrieve firmware defaults for target version {UpdatePackage.FirmwareVersion} and parameter set style {parameterSetStyle}.");
                    throw new InvalidOperationException($"Could not retrieve firmware defaults for target version {UpdatePackage.FirmwareVersion} and parameter set style {parameterSetStyle}.");
                }

                // The result bundles the target defaults, baseline values, source device values
                // and any value overrides that the loop and the final merge read.
                var setting = migrationParameterSet.GetDfuMigrationParameterSet(currentDeviceValues, targetFirmwareDefaults);
                var firmwareMigrationDigitalValues = new DigitalInstrumentValues();
                // Walks every parameter of the target metadata, context by context and group by
                // group.
                foreach (var eachContext in logicalParameterMetadata.Contexts)
                {
                    foreach (var eachGroup in eachContext.Groups.Values)
                    {
                        foreach (var eachParameter in eachGroup.Parameters.Values)
                        {
                            var eachParameterIdentifier = new ParameterIdentifier(eachContext.Name, eachParameter.Name);
                            // A parameter with no target default is skipped and does not appear in
                            // the snapshot at all.
                            if (!setting.TargetFirmwareDefaults.TryGetValue(eachParameterIdentifier, out var eachTargetDefaultValue))
                                continue;
                            var hasBaselineValue = setting.TargetBaselineValues.TryGetValue(eachParameterIdentifier, out var eachBaselineValue);
                            var isEntireParameterPreserved =
                                preservationSet.GetIsEntireParameterSelectedForPreservation(eachContext,
                                    eachParameter);
                            var hasSourceValue = setting.SourceDeviceValues.TryGetValue(eachParameterIdentifier, out var eachSourceValue);
                            // Seeds every entry with the baseline value. When no baseline exists,
                            // the entry holds the target default unless a later branch replaces it.
                            firmwareMigrationDigitalValues[eachParameterIdentifier] = hasBaselineValue ? eachBaselineValue : eachTargetDefaultValue;
                            // Partial preservation applies only when the whole parameter is not
                            // preserved, element ranges were selected, and the device has a source
                            // value. Example with default D, baseline B and source S: a wholly
                            // preserved parameter ends as S, and an unpreserved one ends as B.
                            // With no baseline and no preservation it ends as D. A wholly
                            // preserved parameter with no source value keeps B, or D when there is
                            // no baseline.
                            if (!isEntireParameterPreserved
                                && preservationSet.TryGetParameterElementRangesSelectedForPreservation(eachContext,
                                    eachParameter, out var eachElementPreservationRangeCollection)
                                && hasSourceValue)
                            {
                                // Finds the matching context, group and parameter by Id in the
                                // target metadata. Any missing level is logged and throws, because
                                // merging elements needs the target parameter's definition.
                                var targetContext = logicalParameterMetadata.Contexts.FirstOrDefault(x => x.Id == eachContext.Id);
                                if (targetContext == null)
                                {
                                    _logger.Error($"Parameter {eachParameterIdentifier} is partially preserved but context {eachContext.Name} can't be found in the target firmware LPI {logicalParameterMetadata.LogicalParameterInterfaceVersion}");
                                    throw new InvalidOperationException($"Parameter {eachParameterIdentifier} is partially preserved but context {eachContext.Name} can't be found in the target firmware LPI {logicalParameterMetadata.LogicalParameterInterfaceVersion}");
                                }

                                if (!targetContext.Groups.TryGetValue(eachGroup.Id, out var targetGroup))
                                {
                                    _logger.Error($"Parameter {eachParameterIdentifier} is partially preserved but group {eachGroup.Name} can't be found in {eachContext.Name} in the target firmware LPI {logicalParameterMetadata.LogicalParameterInterfaceVersion}");
                                    throw new InvalidOperationException($"Parameter {eachParameterIdentifier} is partially preserved but group {eachGroup.Name} can't be found in {eachContext.Name} in the target firmware LPI {logicalParameterMetadata.LogicalParameterInterfaceVersion}");
                                }

                                if (!targetGroup.Parameters.TryGetValue(eachParameter.Id, out var targetParameter))
                                {
                                    _logger.Error($"Parameter {eachParameterIdentifier} is partially preserved but parameter {eachParameter.Name} wasn't in group {eachGroup.Name} in {eachContext.Name} in the target firmware LPI {logicalParameterMetadata.LogicalParameterInterfaceVersion}");
                                    throw new InvalidOperationException($"Parameter {eachParameterIdentifier} is partially preserved but parameter {eachParameter.Name} wasn't in group {eachGroup.Name} in {eachContext.Name} in the target firmware LPI {logicalParameterMetadata.LogicalParameterInterfaceVersion}");
                                }

                                // The merge starts from the same baseline-or-default value that
                                // was seeded above.
                                var digitalValuesForWhichTargetValueNotYetResolved = new DigitalInstrumentValues();
                                if (hasBaselineValue)
                                    digitalValuesForWhichTargetValueNotYetResolved[eachParameterIdentifier] =
                                        eachBaselineValue;
                                else
                                    digitalValuesForWhichTargetValueNotYetResolved[eachParameterIdentifier] =
                                        eachTargetDefaultValue;
                                // Only this parameter's source value is passed, so the helper
                                // merges just its selected element ranges into the starting value.
                                var sourceDeviceValues = new DigitalInstrumentValues { [eachParameterIdentifier] = eachSourceValue };
                                // The helper's result for this parameter is merged into the
                                // snapshot with AddRange.
                                firmwareMigrationDigitalValues.AddRange(MigrationHelpers.GetTargetParameterValueWithPreservedSourceElements(
                                    sourceDeviceValues,
                                    digitalValuesForWhichTargetValueNotYetResolved, eachParameterIdentifier,
                                    eachElementPreservationRangeCollection, eachParameter, targetParameter, _logger));
                            }
                            else if (isEntireParameterPreserved && hasSourceValue)
                            {
                                // A wholly preserved parameter carries the device's value
                                // unchanged.
                                firmwareMigrationDigitalValues[eachParameterIdentifier] = eachSourceValue;
                            }
                            else if (!isEntireParameterPreserved && hasBaselineValue)
                            {
                                // Writes the same baseline value that was seeded above, so this
                                // branch leaves the entry as it was.
                                firmwareMigrationDigitalValues[eachParameterIdentifier] = eachBaselineValue;
                            }
                        }
                    }
                }

                // Overrides are merged after the loop, once every parameter has its migrated
                // value. The null-conditional count check skips both a null and an empty
                // collection.
                if (setting.TargetValueOverrides?.Count > 0)
                    firmwareMigrationDigitalValues.AddRange(setting.TargetValueOverrides);

                // Converts the native values into multi-tone form with the
                // FrequencyAndLevelParameterProviderPiccolo provider. The snapshot object itself
                // is what is returned afterwards.
                IMultiToneParameterMigration parameterIterator =
                    new MultiToneParameterMigration(_targetLogicalMetadata, _targetLogicalMetadata, _logger);
                parameterIterator.CreateMultiTonesFromNativeDigitalInstrumentValues(firmwareMigrationDigitalValues, new FrequencyAndLevelParameterProviderPiccolo());
                return firmwareMigrationDigitalValues;
            }
        }

        private async Task TransferAndValidateParameterScriptAsync(DigitalInstrumentValues parameterValueOverrides = null,
            CancellationToken cancellationToken = default, int maximumCountOfParcelsToChain = 16, bool startTheImageSwitchAfterScriptValidation = true)
        {
            // The lock is taken with the caller's token, so a wait cancelled before the lock is
            // acquired throws before any components are built.
            using (var scriptLock = await _parameterScriptGenerationLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // The components are rebuilt on every transfer from fresh device reads, so the
                // script reflects the device's values at transfer time.
                var (parameterScriptPackageDataGenerator, _, _) = await CreateAndReturnParameterScriptGeneratorAndComponentsAsync(parameterValueOverrides).ConfigureAwait(false);
                // The agent transfers the generated script and completes the image transfer. Only
                // after that finishes is the image switch started, and only when requested, still
                // under the lock.
                await _deviceFirmwareUpdateAgent.TransferParameterScriptAndCompleteImageTransferAsync(parameterScriptPackageDataGenerator, cancellationToken, maximumCountOfParcelsToChain).ConfigureAwait(false);
                if(startTheImageSwitchAfterScriptValidation)
                    await _deviceFirmwareUpdateAgent.StartImageSwitchAfterParameterScriptPackageValidatedAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the three migration components for one update attempt. It reads the device's
        /// configuration key, resolves the source and target marketed configurations and chooses a
        /// preservation set. It then looks up path-specific overrides and wraps everything in a
        /// simulated-target migration strategy that drives the script generator. Nothing is stored
        /// in fields, so every call repeats the repository lookups and device reads. It takes no
        /// lock itself; both callers hold the script lock while calling it.
        /// </summary>
        private async Task<(IParameterScriptPackageDataGenerator scriptGenerator, ILogicalEntityPreservationSet preservationSet, IGetMigrationParameterSet migrationParameterSet)> CreateAndReturnParameterScriptGeneratorAndComponentsAsync(DigitalInstrumentValues parameterValueOverrides = null)
        {
            var clonedValueOverrides = parameterValueOverrides?.Clone() ?? new DigitalInstrumentValues();
            var sourceDeviceLpiVersion = _sourceLogicalMetadata.Definition.LogicalParameterInterfaceVersion;
            var parameterSetProvider = _hearingAidControllerCreationData.DataAccess.GetRepository<IParameterSetProvider>();
            var systemParameterSetStyleParameterIdentifier = new ParameterIdentifier("System", "ParameterSetStyle");
            var parameterSetStyle = await _logicalParameterAccessAndConfiguration.ReadValueAsync<string>(systemParameterSetStyleParameterIdentifier, true, true).ConfigureAwait(false);
            var configProvider = _hearingAidControllerCreationData.DataAccess.GetRepository<IInstrumentConfigurationProvider>();
            var productUpdateDataProvider = _hearingAidControllerCreationData.DataAccess.GetRepository<IProductUpdateDataProvider>();
            // The device's configuration key is read on each build and serves as the source side's
            // hearing aid configuration.
            var aidConfiguration = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            var sourceMarketedHearingAidConfiguration = _marketedHearingAidConfigurationFactory.CreateMarketedHearingAidConfiguration(aidConfiguration, configProvider, _applicationCache);
            // The target marketed configuration is derived from the source one for the package's
            // firmware version, configuration version and interface version. A null result means
            // the device has no supported configuration on the target, and the build stops with an
            // exception.
            IMarketedHearingAidConfiguration targetMarketedHearingAidConfiguration = configProvider.GetTargetFirmwareMarketedHearingAidConfiguration(
                sourceMarketedHearingAidConfiguration,
                UpdatePackage.FirmwareVersion,
                UpdatePackage.FirmwareConfigurationVersion,
                _logger, UpdatePackage.LogicalParameterInterfaceVersion);
            if(targetMarketedHearingAidConfiguration == null)
            {
                _logger.Error($"There are no supported marketed hearing aid configurations for this device on {UpdatePackage.FirmwareVersion}");
                throw new InvalidOperationException($"There are no supported marketed hearing aid configurations for this device on {UpdatePackage.FirmwareVersion}");
            }
            ITargetImageSimulatedConfigurationParametersGenerator simulatedConfigurationParametersGenerator =
                new TargetImageSimulatedConfigurationParametersGenerator(parameterSetProvider, _logger);
            // Uses the injected simulated controller factory when present, otherwise builds one
            // from the creation data, the parameter configuration and the directory service.
            var simulatedControllerFactory = _simulatedHearingAidControllerFactory ??
                new SimulatedHearingAidControllerFactoryWithCreationData(_hearingAidControllerCreationData,
                _logicalParameterAccessAndConfiguration.Configuration,
                _directoryService, _logger);

            
            // Source and target are each identified by a firmware version paired with a marketed
            // configuration. These pairs select both the preservation targets and the
            // path-specific overrides.
            var sourceVersion = new MarketedFirmwareVersion(_sourceFirmwareVersion, sourceMarketedHearingAidConfiguration);
            var targetVersion = new MarketedFirmwareVersion(UpdatePackage.FirmwareVersion, targetMarketedHearingAidConfiguration);
            // The source side describes the running image. The target side is built from the
            // update package and the derived target configuration key.
            var sourceMetadataAndConfiguration = new LogicalMetadataAndDeviceConfiguration
            {
                FirmwareConfiguration = _sourceFirmwareConfigurationVersion,
                HearingAidConfiguration = aidConfiguration,
                LogicalParameterMetadata = _sourceLogicalMetadata,
                FirmwareVersion = _sourceFirmwareVersion
            };
            var targetMetadataAndConfiguration = new LogicalMetadataAndDeviceConfiguration
            {
                FirmwareConfiguration = UpdatePackage.FirmwareConfigurationVersion,
                HearingAidConfiguration = targetMarketedHearingAidConfiguration.ToHearingAidConfigurationKey(),
                LogicalParameterMetadata = _targetLogicalMetadata,
                FirmwareVersion = UpdatePackage.FirmwareVersion
            };

            ILogicalEntityPreservationSet dfuPreservationSet;
            // When the configuration flag is set, every source parameter is preserved and no
            // preservation targets are looked up. A missing configuration counts as false.
            if (_optionalConfiguration?.OverrideMelverexMigrationTargetsAndPreserveAllParameters ?? false)
                dfuPreservationSet = LogicalEntityPreservationSet.CreatePreserveAllParametersPreservationSet(_sourceLogicalMetadata.Definition);
            else
            {
                // A null result for the source-to-target path throws, because migration cannot go
                // ahead without either preservation targets or the preserve-all flag.
                var preservationTargets = productUpdateDataProvider.GetPreservationTargetsForUpdatePath(sourceVersion, targetVersion);
                if (preservationTargets == null)
                {
                    _logger.Error($"No preservation targets found in Melverex export for {_sourceFirmwareVersion} to {UpdatePackage.FirmwareVersion} and the configuration option to force preserving all parameters was not set.");
                    throw new InvalidOperationException($"No DFU parameter migration data is available for the path from {_sourceFirmwareVersion} to {UpdatePackage.FirmwareVersion}");
                }

                dfuPreservationSet = new LogicalEntityPreservationSet(preservationTargets);
            }

            // The overrides provider may come back null. The strategy receives it as it is, and
            // its presence is logged.
            var pathSpecificOverrides= _pathSpecificOverridesFactory?.GetParameterOverridesProviderForPath(sourceVersion, targetVersion,
                _sourceLogicalMetadata,
                _targetLogicalMetadata, _sourceFirmwareConfigurationVersion, _isPcFittingSessionType);
            
            _logger.Info($"Path specific overrides available: {pathSpecificOverrides != null}");

            // The caller's parameterValueOverrides reach the strategy here, together with the
            // preservation set, both metadata and configuration descriptions, the simulated target
            // generator and the path-specific overrides.
            IGetMigrationParameterSet getParameterSetStrategy =
                new GetSimulatedTargetDeviceWithOverridesParameterSet(
                    dfuPreservationSet,
                    sourceMetadataAndConfiguration,
                    targetMetadataAndConfiguration,
                    simulatedConfigurationParametersGenerator,
                    simulatedControllerFactory,
                    _hearingAidControllerCreationData.DataAccess, _logger, parameterValueOverrides, pathSpecificOverrides);
            // The generator receives the strategy, the agent's source AFS file directory, both
            // metadata, the preservation set and the optional configuration. The preservation set
            // and strategy are also returned, so the snapshot can use them without the generator.
            return (_scriptGeneratorFactory.GetParameterScriptPackageDataGenerator(getParameterSetStrategy,
                        _logicalParameterAccessAndConfiguration, UpdatePackage.FirmwareVersion,
                        _hearingAidControllerCreationData.DataAccess.GetRepository<IProductUpdateDataProvider>(),
                        _parameterScriptElementFactory, _deviceFirmwareUpdateAgent.UpdatePathAfsMetadata.SourceDeviceAfsFileDirectory,
                        sourceMetadataAndConfiguration.LogicalParameterMetadata,
                        targetMetadataAndConfiguration.LogicalParameterMetadata,
                        dfuPreservationSet, _optionalConfiguration),
                dfuPreservationSet, getParameterSetStrategy);
        }

        /// <summary>
        /// Starts the image switch after the parameter script has been transferred to the hearing aid and validated on the aid successfully.
        /// </summary>
        /// <remarks>This is not called automatically on bicore aids to allow starting the update process on both aids at the same time.</remarks>
        public Task StartImageSwitchAfterParameterScriptPackageValidatedAsync() => _deviceFirmwareUpdateAgent.StartImageSwitchAfterParameterScriptPackageValidatedAsync();

        /// <summary>
        /// Sends the protocol command to confirm the new image once it has been loaded.
        /// </summary>
        /// <param name="newTargetVersionProtocol">Implementation protocol to relay to the device with new target firmware version information.</param>
        /// <param name="targetFirmwareVersion">The firmware version that was transferred to the device to assign to the 'new' image.</param>
        public Task ConfirmTargetImageAsync(FCP.Protocols.IProtocol newTargetVersionProtocol, FirmwareVersion targetFirmwareVersion) => _deviceFirmwareUpdateAgent.ConfirmTargetImageAsync(newTargetVersionProtocol, targetFirmwareVersion);
        /// <summary>
        /// Confirms the target image for paired bicore aids at or around the same time so both aids complete the update before either one
        /// switches to the old target image.
        /// </summary>
        /// <param name="deviceOneTargetVersionProtocol">Implementation protocol to relay to the first aid with new target firmware version information.</param>
        /// <param name="deviceTwoTargetVersionProtocol">Implementation protocol to relay to the second aid with new target firmware version information.</param>
        /// <param name="targetFirmwareVersion">The firmware version that was transferred to the device to assign to the 'new' image.</param>
        public Task ConfirmPairedTargetImagesAsync(FCP.Protocols.IProtocol deviceOneTargetVersionProtocol, FCP.Protocols.IProtocol deviceTwoTargetVersionProtocol, FirmwareVersion targetFirmwareVersion) => _deviceFirmwareUpdateAgent.ConfirmPairedTargetImagesAsync(deviceOneTargetVersionProtocol, deviceTwoTargetVersionProtocol, targetFirmwareVersion);

        /// <summary>
        /// Asynchronously indicates the data transfer state.
        /// </summary>
        /// <param name="cancellationToken">Specifies a cancellation token that may be used to cancel the read operation.</param>
        /// <returns>ValueTask to indicate whether the existing application transfer is complete.</returns>
        public Task<bool> ReadIsApplicationPackageTransferCompleteAsync(CancellationToken cancellationToken = default)
        {
            // Logs the target version, then returns the agent's read task unchanged.
            _logger.Info($"{nameof(ReadIsApplicationPackageTransferCompleteAsync)} called for update package target version {UpdatePackage.FirmwareVersion}");
            return _deviceFirmwareUpdateAgent.ReadIsApplicationPackageTransferCompleteAsync(cancellationToken);
        }

        /// <summary>
        /// Releases resources associated with the object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless.
            if (!_disposed)
            {
                // The agent is disposed only on an explicit Dispose, and only when it implements
                // IDisposable.
                if (disposing)
                {
                    (_deviceFirmwareUpdateAgent as IDisposable)?.Dispose();
                }
                // Marked even when called without disposing, so managed cleanup is never attempted
                // afterwards.
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases resources associated with the object.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup path.
            Dispose(disposing: true);
        }
    }
}
