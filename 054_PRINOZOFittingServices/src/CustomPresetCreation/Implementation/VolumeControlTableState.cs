/*
 * Snaps a desired volume index onto an entry of a volume control table described by step size and
 * bounds.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Fitting.Services.CustomPresetCreation.Implementation
{
    public record VolumeControlTableState(
        int VolumeControlStepSize,
        int VolumeMaxIndex,
        int VolumeMinIndex);

    public static class VolumeControlTableStateExtensions
    {
        public static int GetValidIndex(this VolumeControlTableState state, int desiredIndex)
        {
            desiredIndex = desiredIndex.LimitByBounds(state.VolumeMinIndex, state.VolumeMaxIndex);

            // Steps down from the maximum. With max 10, min 0 and step 3, the entries are 10, 7, 4
            // and 1, so 5 gives 4, and 0 falls through to the minimum.
            for (var index = state.VolumeMaxIndex; index >= state.VolumeMinIndex; index -= state.VolumeControlStepSize)
            {
                if (index <= desiredIndex)
                {
                    return index;
                }
            }

            return state.VolumeMinIndex;
        }
    }
}
