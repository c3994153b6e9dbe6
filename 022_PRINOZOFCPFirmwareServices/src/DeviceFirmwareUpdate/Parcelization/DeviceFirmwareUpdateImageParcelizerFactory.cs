using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using Nito.AsyncEx;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public class DeviceFirmwareUpdateImageParcelizerFactory
        : IDeviceFirmwareUpdateImageParcelizerFactory, IHasPackageFormatVersion, IHasPackageId
    {
        private readonly INonvolatileMemoryMapFactory _nonvolatileMemoryMapFactory;
        private readonly IDeviceFirmwareUpdateParcelFactory _parcelFactory;
        private readonly IDeviceFirmwareUpdatePackage _updatePackage;
        private readonly ICrc32ChecksumTracker _checksumTracker;
        private readonly ICategorizedLogger _logger;
        private readonly ParcelDataByteLength _maximumApplicationPackageParcelDataLength;
        private readonly bool _supportsSavingParameterArrayById;
        private readonly string _parameterSetStyle;
        private IApplicationPackageNvmDataParcelizersFactory _applicationPackageContentParcelizersFactory;
        private readonly bool _enableDifferentialDfu;
        private readonly bool _preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption;
        private readonly bool _isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug;
        private bool? _mostRecentlyUsedDifferentialDfuAllowedState;

        /// <summary>
        /// Lazy factory value that creates the acoustics, TalnoMex, DSP package parcelizers asynchronously.
        /// </summary>
        private readonly AsyncLazy<(PackageParcelizerCreationError, IDeviceFirmwareUpdateImageParcelizer)> _applicationPackageParcelizerInstance;

        /// <summary>
        /// The non-volatile memory assets that need to be transferred to successfully update the device.
        /// </summary>
        private IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> _applicationPackageAssets;

        private IPackageTransferHistoryReader _packageTransferHistoryReader;

        /// <summary>
        /// Parcelizer instance that requires the target device to provide its current sequence number.
        /// Best effort is used to set the initial position of the written parcels.
        /// </summary>
        private IDeviceFirmwareUpdateImageParcelizer _applicationPackageParcelizer;

        private readonly bool _enableIncrementalDfu = true;
        private readonly IPackageTransferHistoryReaderFactory _historyReaderFactory;
        private readonly IDifferentialDfuBitStreamDataProvider _differentialDfuBitStreamProvider;
        private readonly bool _zurichIp4BookmarkSupportBugWorkaround;
        private readonly IUpdatePathAfsCompatibility _sourceAndTargetAfsMigrationCompatibility;

        /// <summary>
        /// Parcelizer factory that is responsible for returning appropriately configured parcelizer instances.
        /// </summary>
        /// <param name="nonvolatileMemoryMapFactory">
        /// Target device-specific factory of non-volatile memory asset instances.
        /// </param>
        /// <param name="updatePackage">
        /// The update package providing files used for a certain device update.
        /// </param>
        /// <param name="checksumTracker">
        /// Running tally of the CRC32 checksum for the packages being sent.
        /// </param>
        /// <param name="packageTransferHistoryReaderFactory">
        /// Factory implementation responsible for reading the history of a package transfer.
        /// </param>
        /// <param name="logger">
        /// Receiver of logging calls coming from internal logic operations.
        /// </param>
        /// <param name="incrementalDfuSupportedAndRequested">
        /// Whether or not the device and PRINOZO agree to support incremental DFU.
        /// </param>
        /// <param name="parcelFactory">
        /// Package format version-dependent parcel factory with late-bound dependencies to emit parcels.
        /// </param>
        /// <param name="preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption">See parameter "DFUCore.UseDifferentialDfuInsteadOfIncrementalDfuWhenBothAreAnOption" in Parameters.xml for context.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when parcel memory map factory is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when the parcel factory is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when the update package is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when the CRC32 checksum calculator is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when the history reader factory is null.
        /// </exception>
        public DeviceFirmwareUpdateImageParcelizerFactory(
            INonvolatileMemoryMapFactory nonvolatileMemoryMapFactory,
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            IDeviceFirmwareUpdatePackage updatePackage,
            ICrc32ChecksumTracker checksumTracker,
            IPackageTransferHistoryReaderFactory packageTransferHistoryReaderFactory,
            ICategorizedLogger logger,
            bool incrementalDfuSupportedAndRequested,
            ParcelDataByteLength maximumApplicationPackageParcelDataLength,
            ParcelDataByteLength maximumParameterScriptPackageParcelDataLength,
            IUpdatePathAfsCompatibility afsDirectoryAndPathCompatibility,
            IDifferentialDfuBitStreamDataProvider differentialDfuBitStreamProvider,
            string parameterSetStyle,
            bool supportsSavingParameterArrayById = true,
            bool isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug = false,
            bool zurichIp4BookmarkSupportBugWorkaround = false,
            bool preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption = false)
        {
            _nonvolatileMemoryMapFactory = nonvolatileMemoryMapFactory ?? throw new ArgumentNullException(nameof(nonvolatileMemoryMapFactory));
            _parcelFactory = parcelFactory ?? throw new ArgumentNullException(nameof(parcelFactory));
            _updatePackage = updatePackage ?? throw new ArgumentNullException(nameof(updatePackage));
            _checksumTracker = checksumTracker ?? throw new ArgumentNullException(nameof(checksumTracker));
            _historyReaderFactory = packageTransferHistoryReaderFactory;
            _differentialDfuBitStreamProvider = differentialDfuBitStreamProvider;


            _parameterSetStyle = parameterSetStyle.ThrowIfNullOrEmpty(nameof(parameterSetStyle));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sourceAndTargetAfsMigrationCompatibility = afsDirectoryAndPathCompatibility ?? throw new ArgumentNullException(nameof(afsDirectoryAndPathCompatibility));

            _supportsSavingParameterArrayById = supportsSavingParameterArrayById;
            _zurichIp4BookmarkSupportBugWorkaround = zurichIp4BookmarkSupportBugWorkaround;
            _preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption = preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption;
            _isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug = isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug;

            _maximumApplicationPackageParcelDataLength = maximumApplicationPackageParcelDataLength.ThrowIfNotDefined("DeviceFirmwareUpdateImageParcelizerFactory: Application package parcel data max length", logger, true);
            // The non-short-circuit & always calls GetIsIncrementalDfuSupported. Incremental DFU
            // is enabled only when both the package format version and the caller allow it.
            _enableIncrementalDfu = _parcelFactory.GetIsIncrementalDfuSupported() & incrementalDfuSupportedAndRequested;

            // Differential DFU needs incremental DFU plus parcel factory support. Without a bit
            // stream provider it stays off, and that case is logged as intentionally disabled by
            // the application.
            var enableThisMightGetOverriddenLater = _enableIncrementalDfu && parcelFactory.GetIsDifferentialDfuSupported();
            // This is the upper bound for differential DFU. Per call, parcelizerSettings can still
            // switch it off but never on.
            _enableDifferentialDfu = enableThisMightGetOverriddenLater && differentialDfuBitStreamProvider != null;

            if (enableThisMightGetOverriddenLater && !_enableDifferentialDfu)
            {
                _logger.Info($"Differential DFU is supported but intentionally disabled by the application for the update to {updatePackage.FirmwareVersion}.");
            }

            // Logged when the caller asked for incremental DFU but the package format version did
            // not permit it.
            if (!_enableIncrementalDfu & incrementalDfuSupportedAndRequested)
            {
                _logger.Warn("Incremental DFU was marked as supported by parameter incrementalDfuSupportedAndRequested"
                    + ", but the package format version of the target update package is not recent enough to support it.");
            }

            if (_isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug)
            {
                _logger.Info("This device may need to disable differential DFU if a BadBitstream "
                    + "error code is returned when writing parcels or if a Begin NVM Diff control parcel "
                    + "has been written already.");
            }

            // Incremental DFU is off, so nothing here depends on device state. The AsyncLazy runs
            // the value factory once, on the thread that first awaits it, and all later callers
            // get the same task. The history reader factory is not required on this path and may
            // be null.
            if (!_enableIncrementalDfu)
            {
                _applicationPackageParcelizerInstance =
                    new AsyncLazy<(PackageParcelizerCreationError, IDeviceFirmwareUpdateImageParcelizer)>(
                        () => GetImageApplicationPackageParcelizerValueFactoryAsync(),
                        AsyncLazyFlags.ExecuteOnCallingThread);
                return;
            }

            // The history reader factory may be null only when incremental DFU is disabled. Past
            // this point it must be non-null, because every incremental call creates a history
            // reader from it.
            packageTransferHistoryReaderFactory.ThrowIfNull(nameof(packageTransferHistoryReaderFactory));
            _historyReaderFactory = packageTransferHistoryReaderFactory.ThrowIfNull(nameof(packageTransferHistoryReaderFactory));
        }

        #region IHasPackageFormatVersion

        /// <summary>
        /// Determines the parcelization logic and validation. If invalid/not recognized, Piccolo fails incremental DFU.
        /// </summary>
        public Version PackageFormatVersion => _parcelFactory.PackageFormatVersion;
        #endregion

        #region IHasPackageId

        /// <summary>
        /// Represents the current installed software package on Piccolo.
        /// </summary>
        public int PackageId => _parcelFactory.PackageId;
        #endregion

        /// <summary>
        /// If incremental DFU is either requested by Piccolo or the application layer, as per the data in the info response,
        /// this method will query the target device about its status. This method is also used to trace DFU by device state.
        /// </summary>
        /// <param name="packageInformation">
        /// Response of DfuGetPackageInfo query, or utilized in trace to determine the current device state.
        /// </param>
        public Task<(PackageParcelizerCreationError, IDeviceFirmwareUpdateImageParcelizer)> TryGetImageApplicationPackageParcelizerAsync(
            IDfuGetPackageInfoV1aResponse packageInformation,
            PackageParcelizationConfiguration parcelizerSettings = null
        )
        {
            // With incremental DFU off, every call shares one cached result built without device
            // package information. With it on, the parcelizers are rebuilt on each call, because
            // the device's transfer history and sequence number can change between calls.
            if (!_enableIncrementalDfu)
            {
                return _applicationPackageParcelizerInstance.Task;
            }
            return GetImageApplicationPackageParcelizerValueFactoryAsync(packageInformation, parcelizerSettings);
        }

        private async Task<(PackageParcelizerCreationError, IDeviceFirmwareUpdateImageParcelizer)> GetImageApplicationPackageParcelizerValueFactoryAsync(
            IDfuGetPackageInfoV1aResponse packageInformation = null,
            PackageParcelizationConfiguration parcelizerSettings = null)
        {
            #region Application Package Assets

            // Only reached through the AsyncLazy when incremental DFU is off. Once a parcelizer
            // exists it is returned as is.
            if (!_enableIncrementalDfu && _applicationPackageParcelizer != null)
            {
                return (PackageParcelizerCreationError.None, _applicationPackageParcelizer);
            }

            // Assets are created and logged once per factory instance. Later calls, including
            // incremental ones, reuse the same map.
            if (_applicationPackageAssets == null)
            {
                var applicationPackageAssets = await _nonvolatileMemoryMapFactory
                    .CreateNonvolatileMemoryMapAsync(_updatePackage, this, _parameterSetStyle)
                    .ConfigureAwait(false);

                _applicationPackageAssets = applicationPackageAssets;

                var sb = new StringBuilder();
                foreach (var memoryAssetCollection in _applicationPackageAssets)
                {
                    sb.AppendLine($"Assets for package {_updatePackage.FirmwareVersion}::{_updatePackage.BuildType} for memory ID {memoryAssetCollection.Key}:");
                    foreach (var asset in memoryAssetCollection.Value)
                    {
                        // Each asset is logged with its path, byte length and whether its payload
                        // may be compressed.
                        sb.AppendLine($"\t{asset.AssetPath}, {asset.LengthInBytes}, compress: {asset.CompressDataPayloadIfSupported}");
                    }
                }

                _logger.Info(sb.ToString());
            }

            #endregion

            #region Parcelizers

            // Null settings, or settings with a null AllowDifferentialDfuIfAvailable, count as
            // allowing differential DFU.
            var enableDifferentialDfuAccordingToTargetFirmwareVersion =
                _enableDifferentialDfu && (parcelizerSettings?.AllowDifferentialDfuIfAvailable ?? true);

            var thisFirmwareVersionDisabledDiffDfuInPackageConfiguration = false;
            if (_enableDifferentialDfu)
            {
                var sb = new StringBuilder(256);
                if (!enableDifferentialDfuAccordingToTargetFirmwareVersion)
                {
                    sb.AppendLine($"Differential DFU support has been overridden to false for package {_updatePackage.FirmwareVersion}.");
                }

                // A change in the allowed state since the previous call, in either direction, sets
                // this flag. That forces the content parcelizers factory below to be rebuilt with
                // the new differential setting instead of reusing the old one.
                if (_mostRecentlyUsedDifferentialDfuAllowedState.HasValue && enableDifferentialDfuAccordingToTargetFirmwareVersion != _mostRecentlyUsedDifferentialDfuAllowedState.Value)
                {
                    sb.AppendLine($"Previous application package generation differential DFU support: {_mostRecentlyUsedDifferentialDfuAllowedState.Value}, new support value: {enableDifferentialDfuAccordingToTargetFirmwareVersion}");
                    thisFirmwareVersionDisabledDiffDfuInPackageConfiguration = true;
                }

                _logger.Info(sb.ToString());
                // Remembered so the next call can detect a change in the allowed state.
                _mostRecentlyUsedDifferentialDfuAllowedState = enableDifferentialDfuAccordingToTargetFirmwareVersion;
            }

            // The content parcelizers factory is created once and reused. It is rebuilt only when
            // the differential DFU allowed state has changed since the last call.
            if (_applicationPackageContentParcelizersFactory == null || thisFirmwareVersionDisabledDiffDfuInPackageConfiguration)
            {
                _applicationPackageContentParcelizersFactory = new ApplicationPackageContentParcelizersFactory(
                    _applicationPackageAssets,
                    _enableIncrementalDfu,
                    enableDifferentialDfuAccordingToTargetFirmwareVersion,
                    _parcelFactory.GetAreBookmarksSupported() || _zurichIp4BookmarkSupportBugWorkaround,
                    _maximumApplicationPackageParcelDataLength,
                    _parcelFactory,
                    _checksumTracker,
                    _logger,
                    _preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption);
            }

            #endregion

            #region Get the differential DFU bit stream details here for a later background scan of the log file
            IReadOnlyCollection<DifferentialDfuNvmBlock> supportedPackageDifferentialBitStreamInformation = null;
            // Bit stream details are fetched only when differential DFU is allowed for this call.
            // Otherwise null is passed on to the history reader and the content parcelizers.
            if (_differentialDfuBitStreamProvider != null && enableDifferentialDfuAccordingToTargetFirmwareVersion)
            {
                supportedPackageDifferentialBitStreamInformation = await _differentialDfuBitStreamProvider.GetAvailableDifferentialDfuBitStreamsAsync(_updatePackage, _applicationPackageAssets).ConfigureAwait(false);
            }

            #endregion

            _logger.Info($"The device and the target firmware update package support incremental DFU: {_enableIncrementalDfu}"
                + $" and differential DFU: {_enableDifferentialDfu} (enabled: {enableDifferentialDfuAccordingToTargetFirmwareVersion}).");

            #region ControlParcelLogFileState

            ControlParcelLogFileState deviceParcelLogFileState = null;
            int parcelizationSequenceId = 0;

            if (_enableIncrementalDfu)
            {
                // The checksum is reset before parcelizers are rebuilt, so the running CRC32
                // starts fresh for the application package.
                _checksumTracker.ResetChecksum();
                if (_packageTransferHistoryReader == null)
                {
                    // The history reader is created once and reused on later incremental calls.
                    _packageTransferHistoryReader = _historyReaderFactory.CreatePackageTransferHistoryReader(_applicationPackageAssets);
                }


                // On this path packageInformation must be non-null, because its control parcel
                // count is read directly.
                deviceParcelLogFileState = await _packageTransferHistoryReader.ReadPackageTransferHistoryFromControlParcelLogFileAsync(
                    packageInformation.ControlParcelCount,
                    supportedPackageDifferentialBitStreamInformation).ConfigureAwait(false);

                // With no settings, automatic fallback defaults to allowed. A true result asks the
                // caller to disable differential DFU and reset the agent before any parcelizer is
                // built.
                if (DecideWhetherToRestartPackageTransferWithDifferentialDfuDisabled(
                    deviceParcelLogFileState.NvmDataImageSegmentsFromAfsPackageLogFile,
                    parcelizerSettings?.EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug ?? true))
                {
                    // Informational log statement was written while making this call.
                    // The application should take this information, disable differential DFU,
                    // and reset DFU on the device to start over.
                    return (PackageParcelizerCreationError.DisableDifferentialDfuAndResetAgent, null);
                }

                // Device logs that cannot be used mean resuming is impossible, so the caller must
                // reset the agent.
                if (!deviceParcelLogFileState.DeviceDfuLogsAreUsable)
                {
                    _logger.Info("The state of the records of the incremental DFU progress on the device requires the DFU agent to be reset.");
                    return (PackageParcelizerCreationError.AgentMustBeReset, null);
                }
            }

            // Without incremental support or package information, parcelization starts at sequence
            // 0. Otherwise it continues from the device's reported sequence number.
            if (_parcelFactory.GetIsIncrementalDfuSupported() && packageInformation != null)
            {
                parcelizationSequenceId = (int)packageInformation.SequenceNumber;
            }

            #endregion

            #region Database Line

            // A false result means the content parcelizers factory could not build parcelizers
            // from the device state. The caller must reset the agent rather than resume.
            if (!_applicationPackageContentParcelizersFactory.TryCreateParcelizersForApplicationPackage(
                deviceParcelLogFileState,
                supportedPackageDifferentialBitStreamInformation,
                parcelizationSequenceId,
                out var applicationPackageParcelizers))
            {
                //Something went wrong for an unexpected reason while reading the device's state for incremental DFU.
                //The agent must be reset to start over with a clean slate.
                return (PackageParcelizerCreationError.AgentMustBeReset, null);
            }
            else
            {
                // The buffer size is a rough guess of 30 characters per parcelizer line and only
                // affects allocation.
                var sb = new StringBuilder(applicationPackageParcelizers.Count * 30);
                sb.AppendLine($"Package ID {PackageId} application package parcelizers ordered by sequence number: "
                    + $"(current device sequence number {parcelizationSequenceId}");
                foreach (var contentParcelizer in applicationPackageParcelizers)
                {
                    sb.AppendLine(contentParcelizer.ToString());
                }
                _logger.Info(sb.ToString());
                // The composite parcelizer is cached for reuse by the non-incremental early return
                // above.
                _applicationPackageParcelizer = new DeviceFirmwareUpdateImageParcelizer(applicationPackageParcelizers, 0, _checksumTracker);
                return (PackageParcelizerCreationError.None, _applicationPackageParcelizer);
            }

            #endregion
        }

        /// <summary>
        /// Returns true only when all of these hold: the source firmware has the differential
        /// bad-bitstream issue, the package log holds NVM data records, one of them is an
        /// incomplete differential Begin/End pair present in the control parcel log file, and the
        /// application allows automatic fallback.
        /// </summary>
        private bool DecideWhetherToRestartPackageTransferWithDifferentialDfuDisabled(
            IReadOnlyDictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord> nvmDataControlParcelsFromPackageLog,
            bool applicationAllowsAutomaticFallbackRecovery)
        {
            // If the target firmware has no known bugs with differential DFU, then simply continue with a normal recovery.
            if (!_isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug)
            {
                return false;
            }

            // If no control parcel NVM data is in the package log, then simply continue with a normal recovery.
            if (nvmDataControlParcelsFromPackageLog == null || nvmDataControlParcelsFromPackageLog.Count == 0)
            {
                _logger.Info("No Begin NVM Diff control parcels have been written to the device yet, "
                    + "so we can't tell if the aid was interrupted while transferring differential NVM data.");
                return false;
            }

            // Capture the first (likely only) incomplete Begin/End NVM Diff control parcel from the log.
            var selectedVictim = nvmDataControlParcelsFromPackageLog.FirstOrDefault(x =>
 x.Value.CopyMode == ControlParcelNvmCopyMode.Differential
  && x.Value.IsIncompleteBeginEndControlParcelPair
  && x.Value.IsThisRecordInTheControlParcelLogFile);

            // If an incomplete block is found, the incident of a blind restart will be recorded.
            // The state of automatic fallback may be overridden (while the log statement is submitted already)
            // if the application settings request a manual resume operation.
            if (selectedVictim.Key != null)
            {
                var errMsg = new StringBuilder(512);
                errMsg.AppendLine("The device was interrupted while transferring the differential NVM data for "
                    + $"{selectedVictim.Key.AssetPath}.");

                if (applicationAllowsAutomaticFallbackRecovery)
                {
                    errMsg.AppendLine("PRINOZO will silently restart the DFU agent and not use differential DFU to transfer the package out of an abundance of caution.");
                }
                else
                {
                    errMsg.AppendLine("The application requested that PRINOZO not automatically restart the DFU agent "
                        + "with differential DFU disabled, the transfer may be resumed.");
                }

                _logger.Info(errMsg.ToString());
                // The incident is logged either way. Only the application setting decides whether
                // a restart is requested.
                return applicationAllowsAutomaticFallbackRecovery;
            }

            // If differential DFU data is present in the package log but no interruption can be detected, simply continue with a normal recovery.
            _logger.Info("No incomplete Begin NVM diff control parcels were found in the device's DFU control parcel log file, "
                + "so we can't tell if the aid was interrupted.");
            return false;
        }

        /// <summary>
        /// The script generator reads the device's state (mainly if it's aided or nah) and asks the application-provided set of DCs
        /// to emit a collection of parameter-accumulating set commands on the packaging memory model to build it's scripts on device.
        /// </summary>
        /// <param name="voiceDataMigration">
        /// If non-null, this implementation executes a voice data file migration
        /// process only if a recognized migration sequence and a <b>known and
        /// valid</b> source update path are set up for the target device.
        /// </param>
        public async Task<IDeviceFirmwareUpdateImageParcelizer> GetImageParameterScriptPackageParcelizerAsync(
            IParameterScriptPackageDataGenerator deviceFirmwareUpdateScriptGenerator = null,
            IVoiceDataFileMigration voiceDataMigration = null,
            ParcelDataByteLength parameterScriptPackageMaxParcelDataLength = ParcelDataByteLength.TwoFiftySix)
        {
            IParameterScriptPackage parameterScriptDataPackage = null;
            if (deviceFirmwareUpdateScriptGenerator != null)
            {
                parameterScriptDataPackage = await deviceFirmwareUpdateScriptGenerator.GetParameterScriptPackageDataAsync(false).ConfigureAwait(false);
            }
            else
            {
                // With no generator, an empty package is used. It still gets AFS files and
                // migration entries added below before its bytes are taken.
                parameterScriptDataPackage = new ParameterScriptPackage();
            }

            var parameterArrayById = new SharedAfsFileAndParameterMigration(_supportsSavingParameterArrayById, 1, _logger);
            parameterArrayById.SaveCompatibleAfsFiles(parameterScriptDataPackage, _sourceAndTargetAfsMigrationCompatibility);
            parameterArrayById.SetBatteryStepSizeAndSaveManufacturingVariationId(parameterScriptDataPackage);

            _logger.Info($"Target parameter script AFS file size estimation if known: {parameterScriptDataPackage.EstimatedTargetImageScriptDataLength} bytes.");
            // The estimate is compared with strict greater-than. For example, 15000 bytes only
            // warns, 15001 throws, and 12000 or less passes silently.
            var estimateErrorThreshold = 15000;
            var estimateWarnThreshold = 12000;
            if (parameterScriptDataPackage.EstimatedTargetImageScriptDataLength > estimateErrorThreshold)
            {
                _logger.Error($"The DFU parameter script target image length of {parameterScriptDataPackage.EstimatedTargetImageScriptDataLength}" +
                    $" bytes is at the limit of {estimateErrorThreshold} bytes. Something is wrong.");
                throw new InvalidOperationException($"The DFU parameter script target image length of {parameterScriptDataPackage.EstimatedTargetImageScriptDataLength}" +
                    $" bytes is at the limit of {estimateErrorThreshold} bytes. Something is wrong.");
            }
            else if (parameterScriptDataPackage.EstimatedTargetImageScriptDataLength > estimateWarnThreshold)
            {
                _logger.Warn($"The DFU parameter script target image length of {parameterScriptDataPackage.EstimatedTargetImageScriptDataLength}"
                    + $" bytes is getting dangerously close to the limit of {estimateErrorThreshold} bytes");
            }
            IReadOnlyList<byte> parameterScriptDataPackageBytes = parameterScriptDataPackage.GetParameterScriptPackageBytes();
            // A script with no bytes is rejected, because the data parcelizer would carry nothing
            // between Begin and End.
            if (parameterScriptDataPackageBytes.Count == 0)
            {
                _logger.Error("The parameter script byte length ended up as zero somehow");
                throw new InvalidOperationException();
            }
            IContentParcelizer scriptDataParcelizer = new ParameterScriptDataParcelizer(
                parameterScriptDataPackageBytes,
                _parcelFactory,
                parameterScriptPackageMaxParcelDataLength);

            IReadOnlyCollection<IContentParcelizer> voiceDataTableMigrationParcelizers = null;
            if (voiceDataMigration != null)
            {
                _logger.Info("Creating parameter script package parcelizer required to migrate the voice indicators data file.");
                voiceDataTableMigrationParcelizers = await voiceDataMigration.GetVoiceDataFileMigrationParcelizersAsync(
                    CancellationToken.None,
                    false)
                    .ConfigureAwait(false);
            }

            const int parameterScriptPackageParcelSequenceId = 0;

            // Capacity covers Begin, data and End plus any migration parcelizers, for example 3 +
            // 2 = 5.
            var parcelizers = new List<IContentParcelizer>(3 + (voiceDataTableMigrationParcelizers != null ? voiceDataTableMigrationParcelizers.Count : 0));

            // The checksum is reset right before Begin is added, so the checksum the End
            // parcelizer uses covers only this script package.
            _checksumTracker.ResetChecksum();
            parcelizers.Add(
                new BeginApplicationOrScriptPackageParcelizer(
                _parcelFactory,
                false));

            // This is always true here, since the data parcelizer is created unconditionally
            // above.
            if (scriptDataParcelizer != null)
            {
                parcelizers.Add(scriptDataParcelizer);
            }
            // Migration parcelizers go after the script data and before End, so they fall inside
            // the same Begin/End package.
            if (voiceDataTableMigrationParcelizers != null && voiceDataTableMigrationParcelizers.Count > 0)
            {
                parcelizers.AddRange(voiceDataTableMigrationParcelizers);
            }

            parcelizers.Add(
                new EndApplicationOrScriptPackageParcelizer(
                _parcelFactory,
                _checksumTracker,
                false));

            var sb = new StringBuilder(parcelizers.Count * 30);
            sb.AppendLine($"Package ID {PackageId} parameter script package parcelizers ordered by sequence number: ");
            foreach (var c in parcelizers)
            {
                sb.AppendLine(c.ToString());
            }
            _logger.Info(sb.ToString());

            // The script package always starts at sequence 0, whatever the device's application
            // package sequence is.
            return new DeviceFirmwareUpdateImageParcelizer(parcelizers, parameterScriptPackageParcelSequenceId, _checksumTracker);
        }
    }
}
