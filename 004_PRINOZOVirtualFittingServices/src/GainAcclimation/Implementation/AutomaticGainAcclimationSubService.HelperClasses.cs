using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    #region Interfaces

    /// <summary>
    /// Provides an entry-point to get a PTA value for use in Automatic Gain Acclimation processing.
    /// </summary>
    public interface IPureToneAverageProvider
    {
        /// <summary>
        /// Gets a data member representing the best-available PTA approximation given the current
        /// condition of the live device.
        /// </summary>
        /// <returns>A value representing the current approximation of the user's pure tone average.</returns>
        double GetPureToneAverage();
    }
    #endregion
}
