using System;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Defines the measured data that serves as a marker use supports the collection of measured data. Useful for DI.
    /// </summary>
    public interface IAcousticModelOptimizationSubFeature
    {
        /// <summary>
        /// Raised when the measured real ear data is cleared. The EventArgs carry no payload, so
        /// handlers must read IsMeasuredDataActive for the new state.
        /// </summary>
        event EventHandler<EventArgs> MeasuredRealEarDataCleared;

        /// <summary>
        /// <c>true</c> if measured real ear data has been already loaded and is being used to update the fitting; <c>false</c> otherwise.
        /// </summary>
        bool IsMeasuredDataActive { get; }

        /// <summary>
        /// Clears all measured data.
        /// </summary>
        void ClearAllMeasuredData();
    }
}
