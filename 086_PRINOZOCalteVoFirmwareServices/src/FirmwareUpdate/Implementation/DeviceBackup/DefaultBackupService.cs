/*
 * Keeps one device backup in a single file. Save packs the given instrument values, the running
 * assembly's version, and the update path's label, firmware versions and marketed configurations
 * into a DeviceBackupEntity, then serializes it through the directory service. Restore,
 * GetRecoveryPath and HasAssemblyVersionChanged all read through RestoredBackup, which
 * deserializes the file on first use and keeps the result for later calls. DeviceBackupExists and
 * Delete only check for or remove the file at the configured path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup
{
    public class DefaultBackupService : IDeviceBackupService
    {
        private readonly string _filePath;
        /// <summary>
        /// Filled lazily by RestoredBackup and stays null until the first successful read.
        /// </summary>
        private DeviceBackupEntity _restoredBackup;
        private readonly ICategorizedLogger _logger;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<DeviceBackupEntity> _serializer;

        public DefaultBackupService(string filePath, ISerializer<DeviceBackupEntity> serializer, IDirectoryService directoryService, ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _serializer = serializer.ThrowIfNull(nameof(serializer));
            // A null or whitespace path is rejected here, so every later file call receives a
            // non-empty path.
            _filePath = filePath.ThrowIfNullOrWhiteSpace(nameof(filePath));
            _directoryService = directoryService.ThrowIfNull(nameof(directoryService));
        }

        private DeviceBackupEntity RestoredBackup
        {
            get
            {
                // The file is deserialized at most once while a non-null result is cached. A
                // missing file leaves the field null, and control falls through to the throw
                // below.
                if (_restoredBackup == null)
                {
                    if (DeviceBackupExists())
                    {
                        _logger.Info("Deserializing device backup from {0}", _filePath);
                        _restoredBackup = _serializer.DeserializeFromFile(_filePath, _directoryService);
                        // Runs on each fresh deserialization before the entity is returned, so
                        // callers only see the converted values.
                        FixJsonConversionErrors(_restoredBackup);
                    }
                }


                if (_restoredBackup == null)
                {
                    // Reached both when no backup file exists and when the serializer returns
                    // null.
                    throw new InvalidOperationException("A backup for the connected device was not found.");
                }

                return _restoredBackup;
            }
        }

        /// <summary>
        /// Replaces each instrument value that came back as a DateTime with a DateTimeOffset built
        /// from it. The keys are collected first so the collection is not changed while it is being
        /// enumerated.
        /// </summary>
        private static void FixJsonConversionErrors(DeviceBackupEntity entity)
        {
            var dateBackupKeys = new List<ParameterIdentifier>();
            foreach (var keyValuePair in entity.DigitalInstrumentValues)
            {
                if (keyValuePair.Value is DateTime)
                {
                    dateBackupKeys.Add(keyValuePair.Key);
                }
            }

            foreach (var p in dateBackupKeys)
            {
                entity.DigitalInstrumentValues[p] = new DateTimeOffset((DateTime) entity.DigitalInstrumentValues[p]);
            }
        }

        public void Save(global::PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues valuesToBackup, IProductUpdatePath updatePath)
        {
            var directory = Path.GetDirectoryName(_filePath);
            // GetDirectoryName yields an empty string for a bare file name such as "backup.json";
            // in that case no directory is created and the file goes to the current directory.
            if (string.IsNullOrWhiteSpace(directory) == false && _directoryService.DirectoryExists(directory) == false)
            {
                _logger.Info("Creating directories for device backup path: {0}", directory);
                _directoryService.CreateDirectory(directory, true);
            }

            _logger.Info("Serializing device backup to {0}", _filePath);
            var entity = new DeviceBackupEntity
            {
                DigitalInstrumentValues = valuesToBackup,
                CodeVersion = GetCurrentAssemblyVersion(),
                LabelStringKey = updatePath.LabelStringKey,
                SourceFirmwareVersion = updatePath.SourceMarketedVersion.Version,
                TargetFirmwareVersion = updatePath.TargetMarketedVersion.Version,
                SourceMarketedHearingAidConfiguration = updatePath.SourceMarketedVersion.MarketedHearingAidConfiguration,
                TargetMarketedHearingAidConfiguration = updatePath.TargetMarketedVersion.MarketedHearingAidConfiguration,
            };
            _serializer.SerializeToFile(entity, _filePath, _directoryService);
        }

        public DigitalInstrumentValues Restore()
        {
            return RestoredBackup.DigitalInstrumentValues;
        }

        private static Version GetCurrentAssemblyVersion()
        {
            return typeof (DefaultBackupService).Assembly.GetName().Version;
        }

        public IProductUpdatePath GetRecoveryPath()
        {
            // Rebuilds an update path from the stored urgency, label, versions and configurations;
            // like Restore, it throws InvalidOperationException when no backup exists.
            var backup = RestoredBackup;
            var sourceMarketedVersion = new TeldeLia.Definition.ProductStructures.MarketedFirmwareVersion(backup.SourceFirmwareVersion, backup.SourceMarketedHearingAidConfiguration);
            var targetMarketedVersion = new TeldeLia.Definition.ProductStructures.MarketedFirmwareVersion(backup.TargetFirmwareVersion, backup.TargetMarketedHearingAidConfiguration);
            return new ProductUpdatePath(backup.Urgency, backup.LabelStringKey, sourceMarketedVersion, targetMarketedVersion);
        }

        /// <summary>
        /// Returns true when the code version differs from the one the backup was written with.
        /// </summary>
        public bool HasAssemblyVersionChanged()
        {
            // Compares the running version with the one stored by Save, and throws
            // InvalidOperationException when no backup file exists.
            return !GetCurrentAssemblyVersion().Equals(RestoredBackup.CodeVersion);
        }

        public bool DeviceBackupExists()
        {
            return _directoryService.FileExists(_filePath);
        }

        public void Delete()
        {
            // A missing file is only logged as a warning, so calling Delete twice does not throw.
            if (DeviceBackupExists())
            {
                _directoryService.DeleteFile(_filePath);
            }
            else
            {
                _logger.Warn("Cannot delete device backup. File not found: {0}", _filePath);
            }
        }
    }
}
