using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling
{
    /// <summary>
    /// Provides an interface to a service that executes acoustic optimization
    /// using an TALNOMEX-based model
    /// </summary>
    public interface ITalnomexBasedAcousticModelingService : IVirtualFittingService
    {
        /// <summary>
        /// Gets the acoustic measured feedback path as precomputed by the device
        /// </summary>
        Common.ComponentFramework.Data.Spectrum AcousticMeasuredFeedbackPath { get; }

        /// <summary>
        /// Gets a recommendation of candidates from the acoustic modeling optimization process
        /// for a monaural device
        /// </summary>
        /// <returns>Recommendation</returns>
        AcousticModelingRecommendation GetMonauralAcousticModelRecommendation();

        /// <summary>
        /// Gets a recommendation of candidates from the acoustic modeling optimization process
        /// for a device on a binaural case.
        /// </summary>
        /// <param name="otherSideModelingService">Acoustic modeling service on the other side</param>
        /// <returns>Recommendation</returns>
        BinauralAcousticModelingRecommendation GetBinauralAcousticModelRecommendation(Implementation.TalnomexBasedAcousticModelingService otherSideModelingService);
    }
}
