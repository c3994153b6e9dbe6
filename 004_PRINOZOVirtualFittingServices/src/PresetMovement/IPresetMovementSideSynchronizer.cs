using System;

namespace PRINOZO.VirtualFitting.Services.PresetMovement
{
    /// <summary>
    /// Provides an interface to the Binaural-aware Preset Movement Service to 
    /// create a contextual configuration for a given side of the binaural fit.
    /// </summary>
    internal interface IPresetMovementSideSynchronizer
    {
        /// <summary>
        /// Gets the value representing the key currently selected for binaural synchronization.
        /// </summary>
        Guid? BinauralSynchronizationKey { get; }

        /// <summary>
        /// Provides a preset movement context for binaural scenarios.
        /// </summary>
        /// <param name="fromPresetIndex">The preset index to preserve on the primary object of this synchronizer.</param>
        /// <param name="toPresetIndex">The value indicating which preset slot should be preserved when comparing against this synchronizer.</param>
        void CollectPresetMovementData(int fromPresetIndex, int toPresetIndex);
    }
}
