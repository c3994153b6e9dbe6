/*
 * Builds firmware updaters for a connected device, either to resume a failed update or to offer
 * each update path allowed from the firmware now on the device. Each public call first asks the
 * device whether failure recovery is required. It then gets update paths: in recovery mode from
 * the device backup's stored recovery path, otherwise from the path file filtered by the current
 * firmware version. For each path it builds a collection of commands and services, and
 * CreateFirmwareUpdaterAsync resolves configuration versions, reads the active Bluetooth image and
 * section, builds the update state and step context, and wraps them in a FirmwareUpdater. Data
 * files under the protocol data directory are loaded on first use and cached in fields, and
 * several attributed fields are not set by the constructor, so they must be assigned before any
 * public method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Firmware update detector class that can detect if update is needed
    /// based on the currently used FW and available update paths
    /// </summary>
    public class RecoverableFirmwareUpdateDetector : IRecoverableFirmwareUpdateDetector
    {
        //Dependency fields.
#pragma warning disable 0649
        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;

        /// <summary>
        /// Used only to build the step bypass factory on first access of StepBypassFactory.
        /// </summary>
        [NeedsDependency]
        private readonly IWritableDataPath _writableDataPath;

        /// <summary>
        /// Also assigned in the constructor, where a null argument throws; it is passed unchanged
        /// into every step creation context.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IFirmwareImageProvider _firmwareImageProvider;

        /// <summary>
        /// Read only when building normal (non-recovery) paths, to learn which firmware version the
        /// device runs now.
        /// </summary>
        [NeedsDependency]
        private readonly IFirmwareVersionProvider _versionProvider;

        /// <summary>
        /// Falls back to a new DeviceBackupServiceFactory in the constructor; every public call
        /// asks it for a backup service bound to the parameter access, logger and cache.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IDeviceBackupServiceFactory _backupServiceFactory;

        /// <summary>
        /// May be null, because the constructor accepts null and applies no default; it is handed
        /// through to the step context as is.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IBluetoothFirmwareImageProvider _latestLizardBrainImageProvider;

        /// <summary>
        /// Central device access: it answers the failure-recovery question, supplies device
        /// addresses and Bluetooth parameters, and its Configuration goes into each update state.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccessAndConfiguration _parameterAccess;

        /// <summary>
        /// Assigned in the constructor with a null check, and used once per path to create a
        /// parameter set value provider.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IParameterSetValueProviderFactory _parameterSetValueProviderFactory;

        /// <summary>
        /// Read only in normal mode, to find the hearing aid configuration the device reports.
        /// </summary>
        [NeedsDependency]
        private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        /// <summary>
        /// Passed to every FirmwareUpdater this class creates.
        /// </summary>
        [NeedsDependency]
        private readonly IRecoverableFirmwareUpdateStepProvider _firmwareUpdateStepProvider;
#pragma warning restore 0649

        //Dependencies
        private readonly SsiProtocol _firmwareProtocol;
        /// <summary>
        /// Not null-checked; ProtocolDataPath dereferences it, so a null platform fails on the
        /// first use of that property.
        /// </summary>
        private readonly FirmwarePlatform _firmwarePlatform;
        private readonly IApplicationCache _applicationCache;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IPreservedDataProvider _preservedDataProvider;
        /// <summary>
        /// Optional; when null, no compatible legacy image is looked up and the update state and
        /// step context receive null.
        /// </summary>
        private readonly ILizardBrainProvider _legacyLizardBrainProvider;
        private readonly IFirmwareVersionMapProvider _versionMapProvider;
        private readonly IFirmwareUpdatePathProvider _updatePathProvider;
        private readonly IFirmwareUpdateStateProvider _updateStateProvider;
        private readonly IPostProcessorDataProvider _postProcessorDataProvider;
        private readonly IDecryptionDataProviderFactory _decryptionDataProviderFactory;
        private readonly IHearingAidConfigurationFactory _hearingAidConfigurationFactory;
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

        /// <summary>
        /// Backing fields for the lazily computed values below; null means not computed yet.
        /// </summary>
        private string _protocolDataPath;
        private string _globalFirmwareUpdateDataPath;
        private FirmwareVersionMap _firmwareVersionMap;
        private IPreservedData _preservedData;
        private IPreservedData _preservedSassiData;
        private IDecryptionDataProvider _decryptionDataProvider;
        private IStepBypassServiceFactory _stepBypassFactory;

        /// <summary>
        /// Computed from the platform and common data path on first access and reused for the life
        /// of the instance.
        /// </summary>
        private string ProtocolDataPath => _protocolDataPath ??
                                           (_protocolDataPath = _firmwarePlatform.ProtocolDataDirectory(_commonDataPath));

        /// <summary>
        /// For a common data path P this becomes P/FirmwareUpdate/Global, using the OS path
        /// separator.
        /// </summary>
        private string GlobalFirmwareUpdateDataPath =>
            _globalFirmwareUpdateDataPath ?? (_globalFirmwareUpdateDataPath =
                                                 System.IO.Path.Combine(_commonDataPath.GetCommonDataPath(),
                                                     "FirmwareUpdate", "Global"));

        /// <summary>
        /// The map is loaded once and then used to turn firmware versions into configuration
        /// versions; a null result from Load would cause a reload on every access.
        /// </summary>
        private FirmwareVersionMap FirmwareVersionMap =>
            _firmwareVersionMap ?? (_firmwareVersionMap = _versionMapProvider.Load(_commonDataPath));

        /// <summary>
        /// Loads PreservedMainData.xml from the protocol data directory; if Load returns null, the
        /// ?? pattern retries the load on each access, and that null also sets the "has preserved
        /// data" flag passed to the step context.
        /// </summary>
        private IPreservedData PreservedDataCache => _preservedData ??
                                                     (_preservedData =
                                                         _preservedDataProvider.Load(
                                                             System.IO.Path.Combine(ProtocolDataPath,
                                                                 "PreservedMainData.xml")));

        /// <summary>
        /// Same caching pattern as the main preserved data, for PreservedSassiData.xml.
        /// </summary>
        private IPreservedData PreservedSassiDataCache => _preservedSassiData ??
                                                          (_preservedSassiData =
                                                              _preservedDataProvider.Load(System.IO.Path.Combine(
                                                                  ProtocolDataPath, "PreservedSassiData.xml")));

        /// <summary>
        /// One decryption data provider per instance, created from DecryptionData.xml in the
        /// protocol data directory.
        /// </summary>
        private IDecryptionDataProvider DecryptionDataProviderCache
        {
            get
            {
                // A null result from the factory leaves the field null, so the factory is asked
                // again next time and CreateStepDependencies skips adding it.
                if (_decryptionDataProvider == null)
                {
                    var entityPath = System.IO.Path.Combine(ProtocolDataPath, "DecryptionData.xml");
                    _decryptionDataProvider = _decryptionDataProviderFactory.CreateDataProvider(entityPath);
                }

                return _decryptionDataProvider;
            }
        }

        /// <summary>
        /// Unlike the other cached values, this one is set through ThreadSafe.LazyInit.
        /// </summary>
        private IStepBypassServiceFactory StepBypassFactory =>
            ThreadSafe.LazyInit(ref _stepBypassFactory, () => new StepBypassServiceFactory(_writableDataPath));

        /// <summary>
        /// Initializes a new instance of the <see cref="RecoverableFirmwareUpdateDetector"/> class.
        /// </summary>
        public RecoverableFirmwareUpdateDetector(SsiProtocol protocol, Logger logger,
            FirmwarePlatform firmwarePlatform, IFirmwareUpdateStateProvider updateStateProvider,
            IFirmwareImageProvider firmwareImageProvider, IInstrumentConfigurationProvider instrumentConfigurationProvider,
            IParameterSetValueProviderFactory parameterSetValueProviderFactory, IApplicationCache applicationCache = null,
            ILizardBrainProvider legacyLizardBrainProvider = null, IPreservedDataProvider preservedDataProvider = null,
            IFirmwareVersionMapProvider versionMapProvider = null, IFirmwareUpdatePathProvider updatePathProvider = null,
            IDeviceBackupServiceFactory backupServiceFactory = null, IPostProcessorDataProvider postProcessorDataProvider = null,
            IDecryptionDataProviderFactory decryptionDataProviderFactory = null, IBluetoothFirmwareImageProvider latestLizardBrainImageProvider = null,
            IHearingAidConfigurationFactory hearingAidConfigurationFactory = null)
        {
            // Required arguments throw through ThrowIfNull with the parameter name; the remaining
            // arguments are optional.
            _firmwareProtocol = protocol.ThrowIfNull(nameof(protocol));
            _updateStateProvider = updateStateProvider.ThrowIfNull(nameof(updateStateProvider));
            _firmwareImageProvider = firmwareImageProvider.ThrowIfNull(nameof(firmwareImageProvider));
            // All log output of this class goes through a logger bound to this category, and the
            // same bound logger is shared with steps and updaters.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory("RecoverableFirmwareUpdateDetector");
            _instrumentConfigurationProvider = instrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
            _parameterSetValueProviderFactory = parameterSetValueProviderFactory.ThrowIfNull(nameof(parameterSetValueProviderFactory));

            // Stored without a check; see the field comment.
            _firmwarePlatform = firmwarePlatform;

            _legacyLizardBrainProvider = legacyLizardBrainProvider;
            _latestLizardBrainImageProvider = latestLizardBrainImageProvider;
            // Each optional collaborator below falls back to a default instance when the caller
            // passes null.
            _applicationCache = applicationCache ?? ApplicationCache.Common;
            _updatePathProvider = updatePathProvider ?? new FirmwareUpdatePathProvider();
            _preservedDataProvider = preservedDataProvider ?? new PreservedDataProvider();
            _backupServiceFactory = backupServiceFactory ?? new DeviceBackupServiceFactory();
            _postProcessorDataProvider = postProcessorDataProvider ?? new PostProcessorDataProvider();
            _versionMapProvider = versionMapProvider ?? new FirmwareVersionMapProvider();
            _decryptionDataProviderFactory = decryptionDataProviderFactory ?? new DecryptionDataProviderFactory();
            // The default factory is given the applicationCache argument as passed in, not the
            // resolved _applicationCache field.
            _hearingAidConfigurationFactory = hearingAidConfigurationFactory ?? new HearingAidConfigurationFactory(applicationCache);
        }

        /// <summary>
        /// Returns a list of updaters supported from updaters that can continue a failed update from stored static data.
        /// This is automatically called for the user, so they only should check for this option if they check normal updaters
        /// and no supported updaters are encountered.  If any updaters are returned, the current user session cannot be upgraded
        /// to a non-recovery mode firmware.
        /// </summary>
        public IEnumerable<IFirmwareUpdater> GetAvailableFirmwareUpdates() =>
            GetAvailableFirmwareUpdatesAsync().AwaitSynchronously();

        /// <inheritdoc />
        /// <summary>
        /// Returns a list of updaters supported from updaters that can continue a failed update from stored static data.
        /// This is automatically called for the user, so they only should check for this option if they check normal updaters
        /// and no supported updaters are encountered.  If any updaters are returned, the current user session cannot be upgraded
        /// to a non-recovery mode firmware.
        /// </summary>
        public async Task<IEnumerable<IFirmwareUpdater>> GetAvailableFirmwareUpdatesAsync()
        {
            // The recovery flag decides where paths come from and is also handed to every
            // updater's step context.
            var isRecoveryFromFailedUpdate = await IsFailedFirmwareUpdateAsync().ConfigureAwait(false);
            var allowedPaths = await GetPathInformationAsync(isRecoveryFromFailedUpdate).ConfigureAwait(false);
            // A single backup service is shared by all updaters built in this call.
            var backupService = await _backupServiceFactory.GetOrCreateAsync(_parameterAccess, _categorizedLogger, _applicationCache).ConfigureAwait(false);
            
            // Device addresses are read once and reused for every updater built in this call.
            var physicalConnection = _firmwareProtocol.GetComponent<IPhysicalDeviceConnection>();
            var (ffuAddress, recoveryAddress) = await _parameterAccess.GetDeviceAddressesAsync(physicalConnection).ConfigureAwait(false);

            var updaters = new List<IFirmwareUpdater>();
            // Produces one updater per allowed path; when no paths are allowed, the result is an
            // empty list.
            foreach (var (lizardBrainVersion, updatePath) in allowedPaths)
            {
                // Each path gets its own dependency collection, because CreateFirmwareUpdaterAsync
                // adds path-specific entries to it.
                var dependencies = CreateStepDependencies(backupService, updatePath);

                var newUpdater = await CreateFirmwareUpdaterAsync(updatePath, isRecoveryFromFailedUpdate, dependencies,
                    lizardBrainVersion, ffuAddress, recoveryAddress).ConfigureAwait(false);
                updaters.Add(newUpdater);
            }

            return updaters;
        }
        
        /// <inheritdoc />
        public async Task<IFirmwareUpdater> GetFirmwareUpdaterAsync(IProductUpdatePath updatePath)
        {
            // Builds a single updater for a path the caller already holds, instead of enumerating
            // the allowed paths.
            var isRecoveryFromFailedUpdate = await IsFailedFirmwareUpdateAsync().ConfigureAwait(false);
            var backupService = await _backupServiceFactory.GetOrCreateAsync(_parameterAccess, _categorizedLogger, _applicationCache).ConfigureAwait(false);

            // The path file is read again here only to find the serialized entry matching the
            // caller's source and target versions, which supplies the lizard brain version.
            var updatePaths = _updatePathProvider.GetUpdatePaths(ProtocolDataPath);
            var serializedPathEntity = updatePaths.GetUpdatePath(updatePath.SourceMarketedVersion.Version,
                updatePath.TargetMarketedVersion.Version);


            // Same address lookup as the enumerating method, since the updater needs both the main
            // and the recovery address.
            var physicalConnection = _firmwareProtocol.GetComponent<IPhysicalDeviceConnection>();
            var (ffuAddress, recoveryAddress) = await _parameterAccess.GetDeviceAddressesAsync(physicalConnection).ConfigureAwait(false);
            var dependencies = CreateStepDependencies(backupService, updatePath);
            return await CreateFirmwareUpdaterAsync(updatePath, isRecoveryFromFailedUpdate, dependencies,
                serializedPathEntity.LizardBrainVersion, ffuAddress, recoveryAddress).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<bool> IsFailedFirmwareUpdateAsync()
        {
            // The device itself reports whether a previous update left it needing recovery.
            return _parameterAccess.AidRequiresFirmwareUpdateFailureRecoveryAsync(_categorizedLogger);
        }

        /// <summary>
        /// Creates a collection of objects that are needed by commands and steps to perform successfully.
        /// </summary>
        private ICollection<object> CreateStepDependencies(IDeviceBackupService backupService,
            IProductUpdatePath updatePath)
        {
            // Prefers the target's hearing aid configuration and uses the source's only when the
            // path has no target marketed version.
            var hearingAidConfiguration =
                updatePath.TargetMarketedVersion?.MarketedHearingAidConfiguration ??
                updatePath.SourceMarketedVersion.MarketedHearingAidConfiguration;
            var parameterSetValueProvider = _parameterSetValueProviderFactory.CreateValueProvider(hearingAidConfiguration);
            // The protocol's command list is the base of the collection, and the services below
            // are appended after it.
            var dependencies = _firmwareProtocol.GetCommandList()
                .AsCollection<object>();
            dependencies.Add(updatePath);
            dependencies.Add(backupService);
            dependencies.Add(_commonDataPath);
            dependencies.Add(_categorizedLogger);
            dependencies.Add(parameterSetValueProvider);
            dependencies.Add(_hearingAidConfigurationFactory);
            // Added only when the decryption data provider is non-null.
            dependencies.AddIfNotNull(DecryptionDataProviderCache);
            return dependencies;
        }

        /// <summary>
        /// Gets the correct parts of the FirmwarePath needed for the update
        /// </summary>
        /// <param name="isRecoveryFromFailedUpdate"></param>
        private async Task<ICollection<(FirmwareVersion, IProductUpdatePath)>> GetPathInformationAsync(bool isRecoveryFromFailedUpdate)
        {
            // The path file in the protocol data directory is read on every call, with no caching.
            var updatePaths = _updatePathProvider.GetUpdatePaths(ProtocolDataPath);

            // In recovery mode the device's current version is not used; the path stored by the
            // backup service is resumed instead.
            if (isRecoveryFromFailedUpdate)
            {
                var updateBackup = await _backupServiceFactory.GetOrCreateAsync(_parameterAccess, _categorizedLogger, _applicationCache).ConfigureAwait(false);
                var recoveryUpdatePath = updateBackup.GetRecoveryPath();
                // Looks up the serialized entry with the same source and target versions to get
                // the lizard brain version for the recovery path.
                var serializedPathEntity =
                    updatePaths.GetUpdatePath(recoveryUpdatePath.SourceMarketedVersion.Version, recoveryUpdatePath.TargetMarketedVersion.Version);

                // Recovery always yields exactly one path.
                return new[] { (serializedPathEntity.LizardBrainVersion, recoveryUpdatePath) };
            }

            // Normal mode: the device's current firmware version selects which serialized paths
            // are allowed.
            var sourceVersion = await _versionProvider.GetFirmwareVersionAsync().ConfigureAwait(false);
            var allowedPaths = updatePaths.AllowedUpdatePathsFrom(sourceVersion);

            var hearingAidConfigurationKey = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            // The hearing aid configuration key read from the device is turned into a marketed
            // configuration for the source version.
            var sourceHearingAidConfiguration = MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(hearingAidConfigurationKey, _instrumentConfigurationProvider, _applicationCache);
            var sourceVersionWithHearingAidConfiguration = new MarketedFirmwareVersion(sourceVersion, sourceHearingAidConfiguration);
            var availableUpdatePaths = new List<(FirmwareVersion LizardBrainVersion, IProductUpdatePath)>();
            foreach (var serializedPath in allowedPaths)
            {
                // The target uses the source's hearing aid configuration, so the paths built here
                // keep the configuration unchanged.
                var targetVersionWithHearingAidconfiguration = new MarketedFirmwareVersion(serializedPath.TargetVersion, sourceHearingAidConfiguration);
                var builtPath = new ProductUpdatePath(serializedPath.Urgency, serializedPath.LabelStringKey, sourceVersionWithHearingAidConfiguration, targetVersionWithHearingAidconfiguration);
                // Each entry keeps the serialized path's lizard brain version together with the
                // built path, matching the recovery branch's tuple shape.
                availableUpdatePaths.Add((serializedPath.LizardBrainVersion, builtPath));
            }

            return availableUpdatePaths;
        }

        private async Task<IFirmwareUpdater> CreateFirmwareUpdaterAsync(IProductUpdatePath updatePath,
            bool isRecoveryFromFailedUpdate, ICollection<object> dependencies, FirmwareVersion lizardBrainVersion,
            DeviceAddress mainDeviceAddress, DeviceAddress recoveryDeviceAddress)
        {
            var targetVersion = updatePath.TargetMarketedVersion.Version;
            var sourceVersion = updatePath.SourceMarketedVersion.Version;
            // Throws when the target version has no entry in the version map.
            var targetConfigurationVersion = FirmwareVersionMap.GetConfigurationVersionOrThrow(targetVersion);
            // This variable is still null at the check below, so any target whose platform
            // IsPiccolo() is rejected with NotSupportedException before other work starts.
            ILogicalParameterInterfaceVersion targetLogicalParameterInterfaceVersion = null;
            if (targetConfigurationVersion.FirmwarePlatform.IsPiccolo() && targetLogicalParameterInterfaceVersion == null)
            {
                throw new NotSupportedException("TODO: Provide LPI Version to Firmware Update task.");
            }
            // The source and lizard brain versions must also be present in the map, or these calls
            // throw.
            var sourceConfigurationVersion = FirmwareVersionMap.GetConfigurationVersionOrThrow(sourceVersion);
            var lizardBrainConfigurationVersion = FirmwareVersionMap.GetConfigurationVersionOrThrow(lizardBrainVersion);
            // Null when no legacy provider was supplied or the provider finds no image compatible
            // with the source version and the protocol's memory bank properties.
            var compatibleLizardBrain = _legacyLizardBrainProvider?.GetCompatibleLizardBrainFor(sourceVersion, _firmwareProtocol.MemoryBankProperties);
            if (compatibleLizardBrain != null)
            {
                // A compatible image without an entry point is rejected, because the update state
                // and steps receive this image.
                if (!compatibleLizardBrain.Image.EntryPoint.HasValue)
                {
                    throw new InvalidOperationException(FormattableString.Invariant(
                        $"The lizard brain image compatible with version {sourceVersion} does not have an entry point."));
                }
            }

            // Reads which Bluetooth application image and parameter section are active on the
            // device.
            var (ffuBluetoothApplicationImageNumber, ffuBluetoothParameterSectionNumber) =
                await ReadActiveBleParametersAsync(_parameterAccess).ConfigureAwait(false);

            var lizardBrainActiveBleApplicationImage = ffuBluetoothApplicationImageNumber;
            var lizardBrainActiveBleParameterSection = ffuBluetoothParameterSectionNumber;

            // Asks the running firmware for its version; the false argument is passed as is.
            var currentVersion = await _firmwareProtocol.GetComponent<IFirmwareVersionCommand>().GetFirmwareVersionAsync(false).ConfigureAwait(false);
            // When the device is not running the lizard brain version, the opposite image and
            // section numbers are used in the update state instead of the active ones.
            if (!currentVersion.Equals(lizardBrainVersion))
            {
                lizardBrainActiveBleApplicationImage = DualImageConflictResolverBase.GetOppositeBleImageOrSectionNumber(lizardBrainActiveBleApplicationImage).Value;
                lizardBrainActiveBleParameterSection = DualImageConflictResolverBase.GetOppositeBleImageOrSectionNumber(lizardBrainActiveBleParameterSection).Value;
            }

            // The update state combines versions, configuration versions, device configuration,
            // the chosen Bluetooth image and section, and the compatible legacy image.
            var updateState = _updateStateProvider.CreateState(
                                          sourceVersion, targetVersion,
                                          sourceConfigurationVersion, targetConfigurationVersion, targetLogicalParameterInterfaceVersion,
                                          lizardBrainConfigurationVersion, _parameterAccess.Configuration,
                                          lizardBrainActiveBleApplicationImage, lizardBrainActiveBleParameterSection,
                                          compatibleLizardBrain);
            // Must run before the next line, which reads SourceParameterAccess to build the
            // mirroring writer.
            updateState.CreateSourceParameterAccess();
            var mirroringParameterWriter = new MirroringParameterWriter(updateState.SourceParameterAccess);

            // These entries change the caller's collection, which is why each path gets a fresh
            // one.
            dependencies.Add(mirroringParameterWriter);
            dependencies.Add(updatePath);
            // The preserved data files are loaded here on first use; a null main preserved data
            // turns off the matching flag in the context.
            var preservedData = PreservedDataCache;
            var preservedSassiData = PreservedSassiDataCache;
            var stepContext = new UpdateStepCreationContext(ProtocolDataPath, GlobalFirmwareUpdateDataPath, _firmwareProtocol,
                                                            targetVersion, sourceVersion, dependencies,
                                                            _firmwareImageProvider, _parameterAccess, 
                                                            targetConfigurationVersion, compatibleLizardBrain,
                                                            true, isRecoveryFromFailedUpdate,
                                                            preservedData != null, preservedData,
                                                            preservedSassiData, _postProcessorDataProvider,
                                                            _latestLizardBrainImageProvider);
            // Urgency and label come from the path, so each updater shows the same urgency and
            // label as the path it was built from.
            return new FirmwareUpdater(updatePath.Urgency, updatePath.LabelStringKey, _categorizedLogger, 
                                       updateState, stepContext, StepBypassFactory, _firmwareUpdateStepProvider,
                                       mainDeviceAddress, recoveryDeviceAddress);
        }

        /// <summary>
        /// Returns the active Bluetooth application image and parameter section; when the device
        /// has no separate section parameter, both values are the image number, for example an
        /// image value of 1 gives (1, 1).
        /// </summary>
        private static async Task<(int ApplicationImageNumber, int ParameterSectionNumber)> ReadActiveBleParametersAsync(IDigitalParameterAccess parameterAccess)
        {
            var activeApplicationImageParameter = parameterAccess.GetActiveBluetoothImageParameter();
            // The image parameter is always read, and the section parameter is added only when the
            // device defines one, so a single device read covers both.
            var parametersToRead = new List<ParameterIdentifier>() { activeApplicationImageParameter };
            var activeParameterSectionParameter = parameterAccess.GetActiveBluetoothParameterSectionParameter();
            if (activeParameterSectionParameter.HasValue)
            {
                parametersToRead.Add(activeParameterSectionParameter.Value);
            }
            // The two boolean flags are passed as is; results are looked up by parameter
            // identifier and cast to int.
            var parameterValues = await parameterAccess.ReadValuesAsync(parametersToRead, true, true).ConfigureAwait(false);
            if (activeParameterSectionParameter.HasValue)
            {
                return ( (int)parameterValues[activeApplicationImageParameter], (int)parameterValues[activeParameterSectionParameter.Value]);
            }
            var activeImageAndSectionNumber = (int)parameterValues[activeApplicationImageParameter];
            return (activeImageAndSectionNumber, activeImageAndSectionNumber);
        }
    }
}
