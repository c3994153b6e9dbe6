/*
 * Lists the firmware updates offered for a connected device and reports whether an earlier update
 * was left unfinished. Update paths and the version map are read from data files under the common
 * data path, the firmware version read from the device selects the allowed paths, and each path
 * becomes a FirmwareUpdater with its own update state and step creation context. Fields marked as
 * dependencies are not set by the constructor, so the methods rely on them being filled before
 * they run. The data paths and the preserved Sassi data are computed on first use and then cached
 * for the object's lifetime.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.Parameters.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ParameterIdentifier = PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Represents a firmware update availability detector that provides functionality to determine the
    /// applicability of firmware updates in a recovery scenario, i.e. when the most recent prior firmware update
    /// failed midway, <see cref="IFirmwareUpdateFailureDetector"/>.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.FirmwareServices.FirmwareUpdate.IFirmwareUpdateDetector" />
    public class NonRecoverableFirmwareUpdateDetector : IFirmwareUpdateDetector, IFirmwareUpdateFailureDetector
    {
        private readonly SsiProtocol _firmwareProtocol;
        private readonly FirmwarePlatform _firmwarePlatform;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IFirmwareVersionMapProvider _versionMapProvider;
        private readonly IFirmwareUpdatePathProvider _updatePathProvider;
        private readonly IFirmwareUpdateStateProvider _updateStateProvider;
        private readonly IDecryptionDataProviderFactory _decryptionDataProviderFactory;

        /// <summary>
        /// Not assigned in the constructor; if still null when a method runs, its first dereference
        /// throws NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;

        [NeedsDependency]
        private readonly IFirmwareVersionProvider _versionProvider;

        [SubMembersNeedDependencies]
        private readonly IFirmwareImageProvider _targetFirmwareImageProvider;

        [NeedsDependency]
        private readonly IDigitalParameterAccessAndConfiguration _parameterAccess;

        [NeedsDependency]
        private readonly INonRecoverableFirmwareUpdateStepProvider _firmwareUpdateStepProvider;

        /// <summary>
        /// Backing fields for the lazy paths below, null until first read, so the injected
        /// _commonDataPath must already be present when they are first used.
        /// </summary>
        private string _protocolDataPath;
        private string _globalFirmwareUpdateDataPath;

        private string ProtocolDataPath => _protocolDataPath ??= _firmwarePlatform.ProtocolDataDirectory(_commonDataPath);
        
        /// <summary>
        /// Example: a common data path of root resolves to root/FirmwareUpdate/Global, using the
        /// platform's directory separator.
        /// </summary>
        private string GlobalFirmwareUpdateDataPath => _globalFirmwareUpdateDataPath ??= Path.Combine(
            _commonDataPath.GetCommonDataPath(),
            "FirmwareUpdate",
            "Global");

        private readonly IPreservedDataProvider _preservedDataProvider;
        private IPreservedData _preservedSassiData;

        /// <summary>
        /// Path.ChangeExtension replaces the extension of the protocol directory path instead of
        /// adding a child, so a path ending in Proto gives Proto.PreservedSassiData.xml beside the
        /// directory, and Proto.v2 gives the same name; it is loaded once and reused by every step
        /// creation context.
        /// </summary>
        private IPreservedData PreservedSassiDataCache => 
            _preservedSassiData ??= _preservedDataProvider.Load(Path.ChangeExtension(ProtocolDataPath, "PreservedSassiData.xml"));

        /// <summary>
        /// Initializes a new instance of the <see cref="NonRecoverableFirmwareUpdateDetector"/>
        /// class.
        /// </summary>
        /// <param name="protocol">The SSI protocol.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="firmwarePlatform">The firmware platform.</param>
        /// <param name="updateStateProvider">The firmware update state provider.</param>
        /// <param name="targetFirmwareImageProvider">The target firmware image provider.</param>
        /// <param name="updatePathProvider">The firmware update path provider (optional, default <see cref="FirmwareUpdatePathProvider"/>).</param>
        /// <param name="versionMapProvider">The firmware version provider (optional, default <see cref="FirmwareVersionMapProvider"/>).</param>
        /// <param name="decryptionDataProviderFactory">The firmware image decryption data provider factory (optional, default <see cref="DecryptionDataProviderFactory"/>).</param>
        public NonRecoverableFirmwareUpdateDetector(
            SsiProtocol protocol,
            Logger logger,
            FirmwarePlatform firmwarePlatform,
            IFirmwareUpdateStateProvider updateStateProvider,
            IFirmwareImageProvider targetFirmwareImageProvider,
            IFirmwareUpdatePathProvider? updatePathProvider = null,
            IFirmwareVersionMapProvider? versionMapProvider = null,
            IDecryptionDataProviderFactory? decryptionDataProviderFactory = null,
            IPreservedDataProvider? preservedDataProvider = null)
        {
            // Optional collaborators fall back to default implementations and required ones go
            // through ThrowIfNull, while firmwarePlatform is stored without any check.
            _firmwarePlatform = firmwarePlatform;
            _firmwareProtocol = protocol.ThrowIfNull(nameof(protocol));
            _updatePathProvider = updatePathProvider ?? new FirmwareUpdatePathProvider();
            _updateStateProvider = updateStateProvider.ThrowIfNull(nameof(updateStateProvider));
            _versionMapProvider = versionMapProvider ?? new FirmwareVersionMapProvider();
            _decryptionDataProviderFactory = decryptionDataProviderFactory ?? new DecryptionDataProviderFactory();
            _targetFirmwareImageProvider = targetFirmwareImageProvider.ThrowIfNull(nameof(targetFirmwareImageProvider));
            // The logger is bound to a fixed category before being stored, so every entry written
            // by this detector carries that category.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory("NonRecoverableFirmwareUpdateDetector");
            _preservedDataProvider = preservedDataProvider ?? new PreservedDataProvider();
        }

        /// <inheritdoc />
        public async Task<bool> IsFailedFirmwareUpdateAsync()
        {
            // A device without the checkpoint parameter is treated as never having started an
            // update, and no status read is attempted.
            if (!_parameterAccess.CheckpointParameterExists())
            {
                return false;
            }

            var currentStatus = await _parameterAccess
                .ReadValueAsync<FirmwareUpdateState>("MDA_FirmwareUpdateStatus")
                .ConfigureAwait(false);
            // Any status other than Idle counts, so a device whose stored status shows an update
            // in any recorded stage is reported as a failed update.
            var updateStarted = currentStatus != FirmwareUpdateState.Idle;
            return updateStarted;
        }

        /// <inheritdoc />
        public IEnumerable<IFirmwareUpdater> GetAvailableFirmwareUpdates()
        {
            // Blocks the calling thread until the asynchronous version finishes.
            return GetAvailableFirmwareUpdatesAsync().AwaitSynchronously();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<IFirmwareUpdater>> GetAvailableFirmwareUpdatesAsync()
        {
            // Paths come from the protocol data directory and are filtered by the version read
            // live from the device, so the result depends on the firmware currently installed.
            var updatePaths = _updatePathProvider.GetUpdatePaths(ProtocolDataPath);
            var sourceVersion = await _versionProvider.GetFirmwareVersionAsync().ConfigureAwait(false);
            var allowedPaths = updatePaths.AllowedUpdatePathsFrom(sourceVersion);
            var versionMap = _versionMapProvider.Load(_commonDataPath);
            // The version map turns firmware versions into configuration versions, here for the
            // source and inside the loop for each target.
            var sourceConfigurationVersion = versionMap.GetConfigurationVersionOrThrow(sourceVersion);

            // Created once before the loop and extended inside it, so every step creation context
            // holds the same collection, which by the end of the loop contains one mirroring
            // writer per path.
            var dependencies = CreateStepDependencies(ProtocolDataPath);
            var bypassServiceFactory = new NullStepBypassServiceFactory();

            // The recovery flag and the device addresses are read once and shared by every updater
            // built below.
            var isFailedFirmwareUpdate = await IsFailedFirmwareUpdateAsync().ConfigureAwait(false);
            var physicalDeviceConnection = _firmwareProtocol.GetComponent<IPhysicalDeviceConnection>();
            var (sourceDeviceAddress, targetDeviceAddress) = await _parameterAccess.GetDeviceAddressesAsync(
                physicalDeviceConnection).ConfigureAwait(false);
            // Capacity matches the allowed path count, one updater per path.
            var firmwareUpdaters = new List<IFirmwareUpdater>(allowedPaths.Count);
            foreach (var path in allowedPaths)
            {
                var targetVersion = path.TargetVersion;
                FirmwareConfigurationVersion? lizardBrainVersion = null;
                var targetConfigurationVersion =
                    versionMap.GetConfigurationVersionOrThrow(targetVersion);
                ILogicalParameterInterfaceVersion? targetLpiVersion = null;
                if (targetConfigurationVersion.FirmwarePlatform.IsPiccolo())
                {
                    throw new NotImplementedException("TODO: Provide LPI Version to Firmware Update task.");
                }

                // No lizard brain and null BLE image and section numbers are passed, so
                // CreateState picks its first factory from the target platform alone, and its
                // other resolvers receive what GetOppositeBleImageOrSectionNumber returns for
                // null.
                var updateState = _updateStateProvider.CreateState(
                    sourceVersion,
                    targetVersion,
                    sourceConfigurationVersion,
                    targetConfigurationVersion,
                    targetLpiVersion,
                    lizardBrainVersion,
                    _parameterAccess.Configuration,
                    null,
                    null);
                // Writes through this writer go to this path's source parameter access, mirrored
                // parameters included.
                var mirroringWriter = new MirroringParameterWriter(updateState.SourceParameterAccess);
                dependencies.Add(mirroringWriter);
                // isRecoveryFromFailedUpdate carries the non-Idle status check into the steps, and
                // the preserved Sassi data is the shared cached instance.
                var stepCreationContext = new UpdateStepCreationContext(
                    ProtocolDataPath,
                    GlobalFirmwareUpdateDataPath,
                    _firmwareProtocol,
                    targetVersion,
                    sourceVersion,
                    dependencies,
                    _targetFirmwareImageProvider,
                    _parameterAccess,
                    targetConfigurationVersion,
                    isRecoveryFromFailedUpdate: isFailedFirmwareUpdate,
                    sassiImagePreservationData: PreservedSassiDataCache);
                // Each updater gets its path's urgency and label, the per-path state and context,
                // and the shared bypass factory, step provider and device addresses.
                firmwareUpdaters.Add(
                    new FirmwareUpdater(
                        path.Urgency,
                        path.LabelStringKey,
                        _categorizedLogger,
                        updateState,
                        stepCreationContext,
                        bypassServiceFactory,
                        _firmwareUpdateStepProvider,
                        sourceDeviceAddress,
                        targetDeviceAddress));
            }

            return firmwareUpdaters;
        }

        private ICollection<object> CreateStepDependencies(
            string protocolDataPath)
        {
            // Decryption data is looked up as DecryptionData.xml inside the protocol data
            // directory, unlike the Sassi file, which sits beside it.
            var decryptionDataPath = Path.Combine(protocolDataPath, "DecryptionData.xml");
            var decryptionDataProvider = _decryptionDataProviderFactory.CreateDataProvider(decryptionDataPath);

            // Starts from the protocol's command list, then adds the logger and, through
            // AddIfNotNull, the decryption data provider.
            var dependencies = _firmwareProtocol.GetCommandList().AsCollection<object>();
            dependencies.Add(_categorizedLogger);
            dependencies.AddIfNotNull(decryptionDataProvider);
            return dependencies;
        }
    }
}
