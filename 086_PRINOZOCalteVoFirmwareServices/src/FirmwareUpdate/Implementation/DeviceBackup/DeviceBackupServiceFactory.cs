/*
 * Builds a DefaultBackupService for each device, using the unique device ID read from the device
 * to name an encrypted JSON file in the FirmwareUpdate/temp folder under the writable data path.
 * When an application cache is passed, one service is kept per device ID and reused; otherwise a
 * new one is built on each call. Building a service also deletes an existing backup file unless
 * the device reports that it needs update-failure recovery.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup
{
    public class DeviceBackupServiceFactory : IDeviceBackupServiceFactory
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<DeviceBackupEntity> _serializer;

        /// <summary>
        /// Set through the dependency attribute rather than the constructor, so it is read lazily
        /// through WorkingDirectory.
        /// </summary>
        [NeedsDependency]
        private readonly IWritableDataPath _writableDataPath;
        private string _workingDirectory;

        public DeviceBackupServiceFactory(ISerializer<DeviceBackupEntity> serializer = null, IDirectoryService directoryService = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;

            _serializer = serializer ?? new JsonSerializer<DeviceBackupEntity>(true).WithEncryption();
        }

        /// <summary>
        /// Computed on first use and then kept for the factory's lifetime.
        /// </summary>
        private string WorkingDirectory => _workingDirectory ?? (_workingDirectory = GetBackupDirectory(_writableDataPath));

        public async Task<IDeviceBackupService> GetOrCreateAsync(IDigitalParameterAccess parameterAccess, ICategorizedLogger logger, IApplicationCache applicationCache = null)
        {
            var uniqueDeviceId = await parameterAccess.GetUniqueDeviceIdAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(uniqueDeviceId))
            {
                // The ID is both part of the backup file name and the cache key, so it is checked
                // before either is used.
                throw new System.IO.InvalidDataException("Cannot create a backup service when the unique device ID is null or whitespace.");
            }

            if (applicationCache is null)
                return await CreateBackupServiceAsync(uniqueDeviceId, parameterAccess, logger).ConfigureAwait(false);

            var cache = applicationCache
                .GetCache<string, IDeviceBackupService>("DeviceBackupServiceFactory");

            // The async creation runs synchronously inside the cache's factory delegate, and only
            // when no service is cached yet for this ID, so a cached service skips the
            // stale-backup check.
            return cache.AddOrGetExisting(uniqueDeviceId, () => CreateBackupServiceAsync(uniqueDeviceId, parameterAccess, logger).AwaitSynchronously());
        }

        public static string GetBackupDirectory(IWritableDataPath writableDataPath)
        {
            return System.IO.Path.Combine(writableDataPath.GetWritableDataPath(), "FirmwareUpdate", "temp");
        }

        private async Task<IDeviceBackupService> CreateBackupServiceAsync(string uniqueDeviceId, IDigitalParameterAccess parameterAccess, ICategorizedLogger logger)
        {
            // For ID "AB12" this gives <WorkingDirectory>/DeviceBackup-AB12.json.enc.
            var backupFile = System.IO.Path.Combine(WorkingDirectory, $"DeviceBackup-{uniqueDeviceId}.json.enc");
            var backupService = new DefaultBackupService(backupFile, _serializer, _directoryService, logger);
            var deviceRequiresUpdateFailureRecovery = await parameterAccess.AidRequiresFirmwareUpdateFailureRecoveryAsync(logger).ConfigureAwait(false);
            // A leftover backup is kept only while the device reports that it needs failure
            // recovery.
            if (backupService.DeviceBackupExists() && deviceRequiresUpdateFailureRecovery == false)
            {
                backupService.Delete();
            }

            return backupService;
        }
    }
}
