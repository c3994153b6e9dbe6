/*
 * Carries one step number for a firmware-load progress event; the number is fixed at construction.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public class FirmwareLoadProgressEventArgs : EventArgs
    {
        public int StepNumber { get; private set; }

        public FirmwareLoadProgressEventArgs(int stepNumber)
        {
            this.StepNumber = stepNumber;
        }
    }
}
