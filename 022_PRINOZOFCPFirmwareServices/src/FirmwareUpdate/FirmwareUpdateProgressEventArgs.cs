/*
 * Event payload naming the progress step an update has reached, as an index into
 * FirmwareUpdater.ProgressSteps.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public FirmwareUpdateProgressEventArgs(int progressStepIndex)
        {
            ProgressStepIndex = progressStepIndex;
        }

        public int ProgressStepIndex { get; }
    }
}
