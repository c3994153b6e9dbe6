/*
 * Builds a device firmware update agent for one update package by first querying the connected
 * device for its parameter set style, firmware and protocol versions, AFS file directory, and
 * package and script capabilities. The style and the directory are kept in instance fields, which
 * each call overwrites, and are then fed to the AFS compatibility check and the parcelizer
 * factory. The compatibility flags are narrowed by the caller's migration choices and by a bond
 * key rule for unencrypted builds. The call throws when the remaining flags fail the minimum
 * check, when no package format is shared with the device, or when the script file lookup fails.
 * The resulting pieces are wired into one DeviceFirmwareUpdateAgent, and asset listing is
 * forwarded unchanged to the injected provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;
using Dfu = PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    public partial class DeviceFirmwareUpdateAgentFactory : IDeviceFirmwareUpdateAgentFactory,
                                                            IDeviceFirmwareUpdatePackageAssetsProvider
    {
        public const int MaximumCountOfParcelsToChain = 16;
        /// <summary>
        /// Protocol versions at or above this cutoff allow chained write-parcel commands.
        /// </summary>
        private static readonly Version ChainingFixupPiccoloProtocolVersionCutoff = new Version(0, 4, 1, 1);
        /// <summary>
        /// Protocol versions strictly below this cutoff mark the source as vulnerable to the
        /// differential bad bitstream bug. The flag goes to both the image parcelizer factory and
        /// the package writer factory.
        /// </summary>
        private static readonly Version IncrementalDfuFirmwareBugFixedProtocolVersionCutoff = new Version(0, 5, 1, 1);

        [SubMembersNeedDependencies]
        private readonly INonvolatileMemoryMapFactory _nonvolatileMemoryMapFactory;

        [SubMembersNeedDependencies]
        private readonly IDeviceFirmwareUpdatePackageAssetsProvider _assetsProvider;

        /// <summary>
        /// Not assigned by the constructor. It is read for the parameter set style at the start of
        /// each agent creation and is passed on to the agent.
        /// </summary>
        [NeedsDependency]
        private readonly ILogicalParameterAccessAndConfiguration _logicalParameterAccessAndConfiguration;

        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;

        private readonly IDirectoryService _directoryService;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly IDfuPackageAgentStatusReaderEventDecoder _getPackageAndStatus;
        private readonly IDfuRequestV1Command _requestOperationCommand;
        private readonly IDfuWriteParcelV1Command _writeParcelCommand;
        private readonly IDfuWriteParcelAsyncV1Command _asyncWriteParcelCommand;
        private readonly IEnsSubscribeV1Command _subscribeToEventNotificationsCommand;

        private readonly IPiccoloEventNotificationServiceNotifier _eventNotifier;

        private readonly IAfsGetDirectoryV1Command _getDirectoryCommand;

        private readonly IAfsReadImageSegmentLogV1Command _readImageSegmentLogFileCommand;
        private readonly IDfuHashNvmBlockV1Command _readDfuNonvolatileMemoryChecksumCommandFactory;

        private readonly IDfuGetPackageCapabilitiesV1Command _getPackageCapabilitiesCommand;
        private readonly IAfsReadDfuPackageV1Command _readDfuPackageControlParcelFilesCommand;
        private readonly IDevGetFirmwareVersionV1Command _firmwareVersionCommand;
        private readonly IDevGetVersionInfoV1Command _versionInfoCommand;
        private readonly IAfsCompatibilityCheck _afsCompatibilityCheckMockOverride;
        private readonly IAfsGetVersionV1Command _afsGetVersionCommand;
        private readonly IAfsGetAttributesV1Command _afsGetAttributesCommand;
        private readonly IApplicationCache _applicationCache;
        private readonly IDevGetProtocolVersionV1Command _readProtocolVersionCommand;

        private readonly IDfuGetScriptCapabilitiesV1Command _getScriptCapabilitiesCommand;

        private readonly ICategorizedLogger _logger;
        private readonly IDeviceConnection _deviceConnection;
        private readonly IProductUpdateDataProvider _productUpdateDataProvider;
        /// <summary>
        /// Overwritten by each CreateDeviceFirmwareUpdateAgentForPackageAsync call with the
        /// device's ParameterSetStyle value, then handed to the image parcelizer factory.
        /// </summary>
        private string _parameterSetStyle;
        /// <summary>
        /// Maps each AFS file id of the source firmware to the file type ids listed for it. It is
        /// rebuilt on each agent creation and used by the compatibility check, the update path
        /// compatibility and the script file lookup.
        /// </summary>
        private Dictionary<int, IReadOnlyCollection<FileTypeIds>> _sourceFirmwareAfsFilesDirectory;

        /// <summary>
        /// Decides whether the bond key file may be kept when updating from sourceFirmwareVersion
        /// to targetFirmwareVersion, and returns false for any source platform other than
        /// FirmwarePlatform.Mozart. Each cutoff test goes through
        /// TryCompareForSamePlatformAndProgram, so a version that cannot be compared with a cutoff
        /// counts as being after it. When the comparisons succeed, saving is allowed only if the
        /// source is past the middle cutoff, the target is past the first cutoff, and the target is
        /// not both at or before the last cutoff and not older than the source.
        /// </summary>
        private static bool AftonDevelopmentFirmwareBondKeyFileSaveChecks(FirmwareVersion sourceFirmwareVersion,
                                                                          FirmwareVersion targetFirmwareVersion)
        {
            if (sourceFirmwareVersion.FirmwarePlatform != FirmwarePlatform.Mozart)
            {
                return false;
            }

            bool allowSave = true;
            FirmwareVersion firstCutoffVersion = new FirmwareVersion(10, 0, 0, 8, 65535);
            FirmwareVersion middleCutoffVersion = new FirmwareVersion(10, 0, 0, 11, 65535);
            FirmwareVersion lastCutoffVersion = new FirmwareVersion(10, 0, 0, 13, 65535);

            // A source at or before the first cutoff can never save. Only when the source is past
            // that cutoff does the target get the same test.
            if (sourceFirmwareVersion.TryCompareForSamePlatformAndProgram(firstCutoffVersion, out int sourceComparedToFirst) && sourceComparedToFirst <= 0)
            {
                allowSave = false;
            }
            else
            {
                if (targetFirmwareVersion.TryCompareForSamePlatformAndProgram(firstCutoffVersion, out int targetComparedToFirst) && targetComparedToFirst <= 0)
                {
                    allowSave = false;
                }
            }

            // Blocks saving when the target is at or before the last cutoff and the source is not
            // newer than the target. Unlike the cutoff tests, the source-to-target comparison uses
            // a plain CompareTo.
            if (targetFirmwareVersion.TryCompareForSamePlatformAndProgram(lastCutoffVersion, out int targetComparedToLast) &&
                targetComparedToLast <= 0 &&
                sourceFirmwareVersion.CompareTo(targetFirmwareVersion) <= 0)
            {
                allowSave = false;
            }

            // The final equality refuses any source at or before the middle cutoff that the
            // earlier steps let through. For example, a source between the first and middle
            // cutoffs with a target past the first cutoff gives sourceAtOrBeforeMiddle true and
            // targetAtOrBeforeFirst false, so allowSave becomes false. A source past the middle
            // cutoff with a target past the last cutoff gives false for both, so a true allowSave
            // is kept.
            bool sourceAtOrBeforeMiddle = sourceFirmwareVersion.TryCompareForSamePlatformAndProgram(middleCutoffVersion, out int sourceComparedToMiddle) &&
                                          sourceComparedToMiddle <= 0;
            bool targetAtOrBeforeFirst = targetFirmwareVersion.TryCompareForSamePlatformAndProgram(firstCutoffVersion, out int targetComparedToFirstAgain) &&
                                         targetComparedToFirstAgain <= 0;
            allowSave &= sourceAtOrBeforeMiddle == targetAtOrBeforeFirst;

            return allowSave;
        }

        public DeviceFirmwareUpdateAgentFactory(IDfuPackageAgentStatusReaderEventDecoder agentStatusReaderDecoder,
                                                IDfuRequestV1Command requestOperationCommand,
                                                IDfuWriteParcelV1Command writeParcelCommand,
                                                IEnsSubscribeV1Command subscribeToEventNotificationsCommand,
                                                IPiccoloEventNotificationServiceNotifier eventNotifier,
                                                IPiccoloCommandProcessor commandProcessor,
                                                INonvolatileMemoryMapFactory nonvolatileMemoryMapFactory,
                                                IDeviceFirmwareUpdatePackageAssetsProvider assetsProvider,
                                                IAfsGetDirectoryV1Command getDirectoryCommand,
                                                IDfuGetPackageCapabilitiesV1Command getPackageCapabilitiesCommand,
                                                IDevGetProtocolVersionV1Command readProtocolVersionCommand,
                                                IDeviceConnection deviceConnection,
                                                ICategorizedLogger logger,
                                                IDevGetFirmwareVersionV1Command firmwareVersionCommand,
                                                IDevGetVersionInfoV1Command versionInfoCommand,
                                                IAfsGetVersionV1Command afsGetVersionCommand,
                                                IAfsGetAttributesV1Command afsGetAttributesCommand,
                                                IDfuGetScriptCapabilitiesV1Command getScriptCapabilitiesCommand,
                                                IProductUpdateDataProvider productUpdateDataProvider,
                                                IApplicationCache applicationCacheOverride = null,
                                                IAfsCompatibilityCheck afsCompatibilityCheckMockOverride = null,
                                                IDfuWriteParcelAsyncV1Command optionalAsyncWriteParcelCommand = null,
                                                IAfsReadImageSegmentLogV1Command readImageSegmentLogFileCommand = null,
                                                IDfuHashNvmBlockV1Command readDfuNonvolatileMemoryChecksumCommandFactory = null,
                                                IAfsReadDfuPackageV1Command readDfuPackageControlParcelFilesCommand = null,
                                                IDirectoryService directoryService = null)
        {
            // Parameters without a default pass through ThrowIfNull. The optional commands and the
            // compatibility check override are stored as given and may stay null, while the
            // directory service and the application cache fall back to DirectoryService.Common and
            // ApplicationCache.Common.
            _getPackageAndStatus = agentStatusReaderDecoder.ThrowIfNull(nameof(agentStatusReaderDecoder));
            _requestOperationCommand = requestOperationCommand.ThrowIfNull(nameof(requestOperationCommand));
            _requestOperationCommand = requestOperationCommand.ThrowIfNull(nameof(requestOperationCommand));
            _writeParcelCommand = writeParcelCommand.ThrowIfNull(nameof(writeParcelCommand));
            _subscribeToEventNotificationsCommand = subscribeToEventNotificationsCommand.ThrowIfNull(nameof(subscribeToEventNotificationsCommand));
            _eventNotifier = eventNotifier.ThrowIfNull(nameof(eventNotifier));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
            _nonvolatileMemoryMapFactory = nonvolatileMemoryMapFactory.ThrowIfNull(nameof(nonvolatileMemoryMapFactory));
            _assetsProvider = assetsProvider.ThrowIfNull(nameof(assetsProvider));
            _getDirectoryCommand = getDirectoryCommand.ThrowIfNull(nameof(getDirectoryCommand));
            _getPackageCapabilitiesCommand = getPackageCapabilitiesCommand.ThrowIfNull(nameof(getPackageCapabilitiesCommand));
            _getScriptCapabilitiesCommand = getScriptCapabilitiesCommand.ThrowIfNull(nameof(getScriptCapabilitiesCommand));
            _versionInfoCommand = versionInfoCommand.ThrowIfNull(nameof(versionInfoCommand));
            _afsGetVersionCommand = afsGetVersionCommand.ThrowIfNull(nameof(afsGetVersionCommand));
            _afsGetAttributesCommand = afsGetAttributesCommand.ThrowIfNull(nameof(afsGetAttributesCommand));
            _firmwareVersionCommand = firmwareVersionCommand.ThrowIfNull(nameof(firmwareVersionCommand));
            _productUpdateDataProvider = productUpdateDataProvider.ThrowIfNull(nameof(productUpdateDataProvider));
            _directoryService = directoryService ?? DirectoryService.Common;
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _readImageSegmentLogFileCommand = readImageSegmentLogFileCommand;
            _readDfuNonvolatileMemoryChecksumCommandFactory = readDfuNonvolatileMemoryChecksumCommandFactory; //optional
            _readDfuPackageControlParcelFilesCommand = readDfuPackageControlParcelFilesCommand; //optional
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));
            _logger = logger.ThrowIfNull(nameof(logger));
            _afsCompatibilityCheckMockOverride = afsCompatibilityCheckMockOverride;
            _asyncWriteParcelCommand = optionalAsyncWriteParcelCommand; //optional
            _readProtocolVersionCommand = readProtocolVersionCommand.ThrowIfNull(nameof(readProtocolVersionCommand));
        }

        /// <summary>
        /// Delegates to the injected provider, which lets this factory also serve as an
        /// IDeviceFirmwareUpdatePackageAssetsProvider.
        /// </summary>
        public Task<IReadOnlyCollection<IDeviceFirmwareUpdatePackage>> GetAvailableFirmwarePackageAssetsAsync(bool onlyReturnEncryptedBuilds = true)
        {
            return _assetsProvider.GetAvailableFirmwarePackageAssetsAsync(onlyReturnEncryptedBuilds);
        }

        /// <summary>
        /// Read at the start of every agent creation to fill _parameterSetStyle.
        /// </summary>
        private static readonly ParameterIdentifier ParameterSetStyleIdentifier = new("System", "ParameterSetStyle");

        /// <summary>
        /// Reads what the source device reports (AFS directory, firmware and protocol versions,
        /// package and script capabilities), checks the update path, and joins the request agent,
        /// parcelizer factory and package writers over the Piccolo DFU commands into an update agent
        /// for the package. Incremental (segment log) DFU is not requested here.
        /// </summary>
        public async Task<IDeviceFirmwareUpdateAgent> CreateDeviceFirmwareUpdateAgentForPackageAsync(
            IDeviceFirmwareUpdatePackage updatePackage,
            Dfu.ParcelDataByteLength applicationPackageMaxParcelLength = Dfu.ParcelDataByteLength.TwoFiftySix,
            Dfu.ParcelDataByteLength parameterScriptPackageMaxParcelLength = Dfu.ParcelDataByteLength.TwoFiftySix,
            PreservableFileCandidates fileMigrationCandidates = PreservableFileCandidates.All,
            DeviceFirmwareUpdateConfiguration optionalConfiguration = null)
        {
            // Checked before any device command is sent, so a null package causes no device
            // traffic.
            if (updatePackage == null)
            {
                throw new ArgumentNullException(nameof(updatePackage));
            }

            // These device reads run one after another, and their results drive the compatibility,
            // format and parcelizer decisions below.
            _parameterSetStyle = await _logicalParameterAccessAndConfiguration.ReadValueAsync<string>(ParameterSetStyleIdentifier).ConfigureAwait(false);
            var sourceFirmwareVersion = await _firmwareVersionCommand.GetFirmwareVersionAsync().ConfigureAwait(false);
            var protocolVersion = await _readProtocolVersionCommand.GetProtocolVersionAsync().ConfigureAwait(false);

            var directory = await _getDirectoryCommand.GetDirectoryAsync().ConfigureAwait(false);
            // Only default directory frames are used. Frames are grouped by FileId, so a file id
            // that appears in two frames becomes one dictionary entry holding both file type ids,
            // in frame order.
            _sourceFirmwareAfsFilesDirectory = directory.Frames.OfType<IAfsGetDirectoryV1DefaultFrame>()
                .GroupBy(frame => (int)frame.FileId)
                .ToDictionary(group => group.Key, group => (IReadOnlyCollection<FileTypeIds>)group.Select(frame => frame.FileTypeId).ToList());

            // A supplied override replaces the real check. Otherwise a new AfsCompatibilityCheck
            // is built for this call from the freshly read directory and source version.
            var afsCompatibilityCheck = _afsCompatibilityCheckMockOverride
                ?? new AfsCompatibilityCheck(_sourceFirmwareAfsFilesDirectory, _afsGetVersionCommand, _afsGetAttributesCommand, _commandProcessor, sourceFirmwareVersion, _logger, _applicationCache);
            var compatibility = await afsCompatibilityCheck.GetAreSourceAndTargetPackageAfsCompatibleAsync(updatePackage).ConfigureAwait(false);

            // Files the caller does not want migrated count as not preservable.
            if (!fileMigrationCandidates.HasFlag(PreservableFileCandidates.ContextFiles))
            {
                compatibility &= ~CompatibilityResults.ContextFiles;
            }
            if (!fileMigrationCandidates.HasFlag(PreservableFileCandidates.VoiceDataFile))
            {
                compatibility &= ~CompatibilityResults.VoiceDataFileCanBeSavedAndIsCompletelyCompatible;
            }
            // The bond key flag is also cleared for a FirmwarePlatform.Mozart source going to an
            // unencrypted build when AftonDevelopmentFirmwareBondKeyFileSaveChecks refuses the
            // version pair. An encrypted package, or a source on another platform, skips that
            // check.
            if (!fileMigrationCandidates.HasFlag(PreservableFileCandidates.BondKeyFile)
                || (sourceFirmwareVersion.FirmwarePlatform == FirmwarePlatform.Mozart
                    && updatePackage.BuildType == Serialization.FwiFile.FirmwareEncryptionType.Unencrypted
                    && !AftonDevelopmentFirmwareBondKeyFileSaveChecks(sourceFirmwareVersion, updatePackage.FirmwareVersion)))
            {
                compatibility &= ~CompatibilityResults.BondKeyFile;
            }
            if (!fileMigrationCandidates.HasFlag(PreservableFileCandidates.BroadcastRecordsFile))
            {
                compatibility &= ~CompatibilityResults.BroadcastIsochronousStreamRecordsFile;
            }

            // The minimum check is told whether the voice data file was a migration candidate. If
            // the check fails, the error is logged and InvalidOperationException ends agent
            // creation before package or script capabilities are queried.
            if (!compatibility.GetIsMinimumCompatibilityToPerformUpdateMet(fileMigrationCandidates.HasFlag(PreservableFileCandidates.VoiceDataFile)))
            {
                _logger.Error($"The AFS of source version {sourceFirmwareVersion} is not compatible with target package {updatePackage.PackageIdentifier:X}: {compatibility}.");
                throw new InvalidOperationException($"The update from {sourceFirmwareVersion} to package {updatePackage.PackageIdentifier:X} is not compatible with the device's file system ({compatibility}).");
            }
            // Pairs the directory with the narrowed flags. The same object goes to both the
            // parcelizer factory and the agent.
            var updatePathCompatibility = new UpdatePathAfsCompatibility(_sourceFirmwareAfsFilesDirectory, compatibility);

            var packageCapabilities = await _getPackageCapabilitiesCommand.GetPackageCapabilitiesAsync().ConfigureAwait(false);
            // Picks the most recent package format version shared by the manifest and the device,
            // and throws if they share none.
            var packageFormat = updatePackage.PackageManifest.GetMostRecentPackageFormatVersionInCommonWith(packageCapabilities.ToList())
                ?? throw new InvalidOperationException($"The device supports none of the package formats of package {updatePackage.PackageIdentifier:X}.");
            var scriptCapabilities = await _getScriptCapabilitiesCommand.GetScriptCapabilitiesAsync().ConfigureAwait(false);
            // These are the script opcodes supported by both sides. They set the parameter array
            // flag below and are handed to the agent.
            var commonScriptCapabilities = updatePackage.PackageManifest.GetSupportedScriptOpcodesInCommonWith(scriptCapabilities.ToList());

            var allowChainingWriteParcelCommands = protocolVersion >= ChainingFixupPiccoloProtocolVersionCutoff;
            var isVulnerableToDifferentialBadBitstreamBug = protocolVersion < IncrementalDfuFirmwareBugFixedProtocolVersionCutoff;
            // Single requires exactly one directory entry that lists FileTypeIds.Script, and
            // throws InvalidOperationException for none or several. That entry's file id is passed
            // to the parcel factory.
            var parameterScriptFileId = _sourceFirmwareAfsFilesDirectory.Single(entry => entry.Value.Contains(FileTypeIds.Script)).Key;

            var parcelFactory = new PiccoloDeviceFirmwareUpdateParcelFactory(packageFormat.PackageFormatVersion, updatePackage.PackageIdentifier, parameterScriptFileId);
            // The parcelizer factory gets a fresh Crc32ChecksumTracker for each agent.
            // supportsSavingParameterArrayById is true only when ScriptSaveParameterArrayV1 is a
            // common opcode, and differential DFU is preferred over incremental DFU only if the
            // configuration says so, defaulting to false when there is no configuration.
            var imageParcelizerFactory = new DeviceFirmwareUpdateImageParcelizerFactory(_nonvolatileMemoryMapFactory,
                parcelFactory,
                updatePackage,
                new Crc32ChecksumTracker(),
                null,
                _logger,
                false,
                applicationPackageMaxParcelLength,
                parameterScriptPackageMaxParcelLength,
                updatePathCompatibility,
                optionalConfiguration?.ManualDifferenceBitstreamDataProvider,
                _parameterSetStyle,
                supportsSavingParameterArrayById: commonScriptCapabilities.Contains(DfuGetScriptCapabilities.ScriptSaveParameterArrayV1),
                isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug: isVulnerableToDifferentialBadBitstreamBug,
                preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption: optionalConfiguration?.PreferDifferentialDfuToIncrementalWhenBothAreAnOption ?? false);

            // The request agent and the progress reporter are handed to both the package writer
            // factory and the returned agent. The reporter starts its background loop as soon as
            // it is constructed.
            var requestOperationAgent = new DeviceFirmwareUpdateRequestOperationAgent(_requestOperationCommand, _subscribeToEventNotificationsCommand,
                _eventNotifier, _getPackageAndStatus, _deviceConnection, _logger);
            var progressReporter = new DeviceFirmwareUpdateProgressReporter(updatePackage, _logger);
            // The async write command is null unless it was given to this factory.
            var parcelStreamWriter = new ParcelStreamWriter(_writeParcelCommand, _commandProcessor, _logger, _asyncWriteParcelCommand);
            var packageWriterFactory = new PackageWriterFactory(imageParcelizerFactory, _getPackageAndStatus, requestOperationAgent,
                progressReporter, parcelStreamWriter, _logger, isVulnerableToDifferentialBadBitstreamBug);

            _logger.Info($"Creating the DFU agent for package {updatePackage.PackageIdentifier:X} from {sourceFirmwareVersion} (protocol {protocolVersion}), compatibility {compatibility}.");
            // Chaining permission comes from the protocol version read above and is passed to the
            // agent, not to the writer factory.
            return new DeviceFirmwareUpdateAgent(_deviceConnection,
                updatePackage,
                progressReporter,
                requestOperationAgent,
                packageWriterFactory,
                updatePathCompatibility,
                _logicalParameterAccessAndConfiguration,
                commonScriptCapabilities,
                _productUpdateDataProvider,
                _logger,
                allowChainingWriteParcelCommands: allowChainingWriteParcelCommands,
                optionalConfiguration: optionalConfiguration,
                directoryService: _directoryService);
        }
    }
}
