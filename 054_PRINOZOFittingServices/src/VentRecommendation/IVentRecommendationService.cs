namespace PRINOZO.Fitting.Services.VentRecommendation
{
    using System;
    using System.Threading.Tasks;
    using Framework;

    /// <summary>
    /// Recommends the measured vent correction of a hearing aid from its feedback canceller calibration
    /// (written from its factory and its callers).
    /// </summary>
    public interface IVentRecommendationService : IFittingService
    {
        /// <summary>
        /// Recommends the vent correction vector of this side.
        /// </summary>
        /// <param name="ventOutCandidateService">(Optional) The candidate service to use instead of one built on this aid's measured data.</param>
        /// <param name="coherenceCalculationFunction">(Optional) The coherence calculation to use instead of the built-in one.</param>
        Task<VentRecommendationResult> DetermineVentOutRecommendationOnThisSideAsync(
            IVentAlgorithmCandidateService ventOutCandidateService = null,
            CoherenceCalculationFunction coherenceCalculationFunction = null);

        /// <summary>
        /// Recommends the vent correction vectors of this side (Item1) and of the other side's service (Item2).
        /// </summary>
        /// <param name="otherSideVentRecommendationService">The other side's service.</param>
        /// <param name="ventOutCandidateService">(Optional) The candidate service of this side.</param>
        /// <param name="broadbandForSinglularCandidateServiceIfComparing">(Optional) The candidate service of the other side.</param>
        /// <param name="coherenceCalculationFunction">(Optional) The coherence calculation to use instead of the built-in one.</param>
        Task<Tuple<VentRecommendationResult, VentRecommendationResult>> DetermineVentOutRecommendationOnBothSidesAsync(
            IVentRecommendationService otherSideVentRecommendationService,
            IVentAlgorithmCandidateService ventOutCandidateService = null,
            IVentAlgorithmCandidateService broadbandForSinglularCandidateServiceIfComparing = null,
            CoherenceCalculationFunction coherenceCalculationFunction = null);
    }
}
