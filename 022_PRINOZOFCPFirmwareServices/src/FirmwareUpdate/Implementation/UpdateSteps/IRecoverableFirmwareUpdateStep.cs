/*
 * Wraps an update step with an integer checkpoint and an optional progress index; these are the
 * items IStepBypassService tracks.
 */
using JetBrains.Annotations;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IRecoverableFirmwareUpdateStep
    {
        int Checkpoint { get; }
        int? ProgressIndex { get; }
        IFirmwareUpdateStep UpdateStep { get; }
    }
}
