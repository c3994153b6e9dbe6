/*
 * Compares firmware update states by their numeric values, except that Success ranks above every
 * other state.
 */
using System;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public static class FirmwareUpdateStateExtensions
    {
        public static bool IsGreaterThan(this FirmwareUpdateState state, FirmwareUpdateState otherState)
        {
            return state.GetStateValue() > otherState.GetStateValue();
        }

        private static uint GetStateValue(this FirmwareUpdateState state)
        {
            if (state == FirmwareUpdateState.Success)
            {
                // Success is given one more than the largest defined enum value, so it outranks
                // every state whatever number it has itself.
                return Enum.GetValues(typeof (FirmwareUpdateState)).Cast<uint>().Max() + 1;
            }

            return (uint)state;
        }
    }
}
