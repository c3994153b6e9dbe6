/*
 * Wraps each update step with its position and, for steps that report progress, a checkpoint
 * number counted from zero. It returns a step bypass service that keeps no progress over those
 * steps, as an already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService
{
    [PublicAPI]
    public class NullStepBypassServiceFactory : IStepBypassServiceFactory
    {
        public Task<IStepBypassService> CreateAsync(
            ICategorizedLogger logger,
            IDigitalParameterAccess parameterAccess,
            IFirmwareUpdateStepCollection updateSteps)
        {
            // Starts at -1 so that the first step reporting progress gets checkpoint 0.
            int persistentStepCheckpoint = -1;
            var recoverableUpdateSteps = new List<IRecoverableFirmwareUpdateStep>(updateSteps.Count);
            for (int i = 0; i < updateSteps.Count; ++i)
            {
                IFirmwareUpdateStep updateStep = updateSteps[i];
                // Only steps with a progress value get a checkpoint. For example, the steps A
                // (progress), B (none) and C (progress) give A at position 0 with checkpoint 0, B
                // at position 1 with no checkpoint, and C at position 2 with checkpoint 1.
                if (updateStep.Progress.HasValue)
                {
                    ++persistentStepCheckpoint;
                    recoverableUpdateSteps.Add(new RecoverableFirmwareUpdateStep(updateStep, i, persistentStepCheckpoint));
                }
                else
                {
                    recoverableUpdateSteps.Add(new RecoverableFirmwareUpdateStep(updateStep, i));
                }
            }

            // An empty step collection is rejected by the service constructor.
            return Task.FromResult<IStepBypassService>(new NullStepBypassService(recoverableUpdateSteps));
        }
    }
}
