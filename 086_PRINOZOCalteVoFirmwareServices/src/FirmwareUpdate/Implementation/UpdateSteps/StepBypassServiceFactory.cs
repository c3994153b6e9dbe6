/*
 * Builds a step bypass service for one device. It reads the device's unique ID, wraps every update
 * step with its list position and, for steps that report progress, a running progress index. The
 * service is built over the backup directory of the writable data path. Any existing progress data
 * is deleted unless the aid reports that it requires firmware update failure recovery.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class StepBypassServiceFactory : IStepBypassServiceFactory
    {
        private readonly IWritableDataPath _writableDataPath;
        private readonly IDirectoryService _directoryService;

        public StepBypassServiceFactory(IWritableDataPath writableDataPath, IDirectoryService directoryService = null)
        {
            // Without an injected directory service, the shared DirectoryService.Common is used.
            _directoryService = directoryService ?? DirectoryService.Common;
            _writableDataPath = writableDataPath.ThrowIfNull(nameof(writableDataPath));
        }

        public async Task<IStepBypassService> CreateAsync(ICategorizedLogger logger,
            IDigitalParameterAccess parameterAccess, IFirmwareUpdateStepCollection updateSteps)
        {
            var deviceId = await parameterAccess.GetUniqueDeviceIdAsync().ConfigureAwait(false);

            // A null, empty or whitespace ID aborts with InvalidDataException before any step is
            // wrapped.
            if (string.IsNullOrWhiteSpace(deviceId))
                throw new InvalidDataException("Cannot create a bypass service when the unique device ID is null or whitespace.");

            // Starting at -1 makes the first progress-reporting step index 0. For example, steps
            // [no progress, progress, progress] get positions 0, 1, 2 and progress indexes none,
            // 0, 1.
            var progressIndex = -1;

            var recoverableUpdateSteps = new List<IRecoverableFirmwareUpdateStep>(updateSteps.Count);
            var backupDir = DeviceBackupServiceFactory.GetBackupDirectory(_writableDataPath);
            for (var index = 0; index < updateSteps.Count; index++)
            {
                var step = updateSteps[index];

                if (step.Progress != null)
                {
                    ++progressIndex;

                    recoverableUpdateSteps.Add(new RecoverableFirmwareUpdateStep(step, index, progressIndex));
                }
                else
                {
                    recoverableUpdateSteps.Add(new RecoverableFirmwareUpdateStep(step, index));
                }
            }

            // The service logs through the parent of the given logger.
            var bypassService = new StepBypassService(logger.ParentLogger, deviceId, backupDir, _directoryService, recoverableUpdateSteps);

            var aidRequiresFirmwareUpdateFailureRecovery = await parameterAccess.AidRequiresFirmwareUpdateFailureRecoveryAsync(logger).ConfigureAwait(false);

            // Progress data survives only when the aid requires recovery; otherwise any existing
            // data is removed.
            if (bypassService.ProgressDataExists() && !aidRequiresFirmwareUpdateFailureRecovery)
                bypassService.DeleteProgressData();

            return bypassService;
        }
    }
}
