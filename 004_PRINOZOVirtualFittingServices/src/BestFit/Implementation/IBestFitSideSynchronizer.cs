using System;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation
{
    /// <summary>
    /// Provides an interface for a per-service side synchronizer.
    /// The implementing class will maintain synchronized data across both sides of a binaural fit
    /// such that all individual per-feature object taking necessary actions
    /// will have the most up to date data available to complete their work.
    /// </summary>
    public interface IBestFitSideSynchronizer
    {
        /// <summary>
        /// Gets the value representing the key currently selected for binaural synchronization.
        /// If this value is null, the BestFitService is not currently in a binaural sequence.
        /// </summary>
        Guid? BinauralSynchronizationKey { get; }
    }
}
