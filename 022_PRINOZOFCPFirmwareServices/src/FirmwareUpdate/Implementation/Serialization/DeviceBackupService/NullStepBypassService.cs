/*
 * Step bypass service that keeps no progress: every step always remains, recording and deleting
 * progress do nothing, and no saved progress is ever reported.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService
{
    [PublicAPI]
    public class NullStepBypassService : IStepBypassService
    {
        public NullStepBypassService(IReadOnlyCollection<IRecoverableFirmwareUpdateStep> updateSteps)
        {
            updateSteps.ThrowIfNullOrEmpty(nameof(updateSteps));
            // The list is stored as it is given. Nothing ever removes steps from it.
            RemainingSteps = updateSteps;
        }

        public IReadOnlyCollection<IRecoverableFirmwareUpdateStep> RemainingSteps { get; }

        public void AdvanceProgress(IRecoverableFirmwareUpdateStep completedStep)
        {
        }

        public void DeleteProgressData()
        {
        }

        public bool ProgressDataExists()
        {
            return false;
        }
    }
}
