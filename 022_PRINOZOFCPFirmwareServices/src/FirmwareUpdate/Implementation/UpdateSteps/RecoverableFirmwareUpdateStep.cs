/*
 * Wraps a firmware update step with a checkpoint and an optional progress index; a null step or a
 * negative checkpoint is rejected.
 */
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class RecoverableFirmwareUpdateStep : IRecoverableFirmwareUpdateStep
    {
        public RecoverableFirmwareUpdateStep(
            IFirmwareUpdateStep updateStep,
            int checkpoint,
            int? progressIndex = null)
        {
            ProgressIndex = progressIndex;
            UpdateStep = updateStep.ThrowIfNull(nameof(updateStep));
            Checkpoint = checkpoint.ThrowIfNegative(nameof(checkpoint));
        }

        public int Checkpoint { get; }

        public int? ProgressIndex { get; }

        public IFirmwareUpdateStep UpdateStep { get; }

        /// <summary>
        /// ToString shows the wrapped step, not the checkpoint or progress index.
        /// </summary>
        public override string ToString() => this.UpdateStep.ToString();
    }
}
