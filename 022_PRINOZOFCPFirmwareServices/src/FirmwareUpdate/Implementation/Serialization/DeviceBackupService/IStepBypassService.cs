/*
 * Tracks which recoverable firmware update steps remain, lets callers record a step as completed,
 * and checks for or deletes the stored progress data.
 */
using JetBrains.Annotations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService
{
    public interface IStepBypassService
    {
        IReadOnlyCollection<IRecoverableFirmwareUpdateStep> RemainingSteps { get; }
        /// <summary>
        /// Records one recoverable step as finished; the steps still to run are read back through
        /// RemainingSteps.
        /// </summary>
        void AdvanceProgress(IRecoverableFirmwareUpdateStep completedStep);
        void DeleteProgressData();
        bool ProgressDataExists();
    }
}
