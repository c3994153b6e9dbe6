namespace PRINOZO.Fitting.Services.VentRecommendation
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the vent recommendation algorithm on measured data.
    /// </summary>
    public interface IVentAlgorithmCandidateService
    {
        /// <summary>
        /// Gets the predicted vent effect of each candidate vent size.
        /// </summary>
        /// <param name="performCoherenceCalculation">(Optional) The coherence calculation to use instead of the built-in one.</param>
        /// <returns>A task that upon completion has returned one predicted vent effect per candidate vent size.</returns>
        Task<IReadOnlyList<double>> GetVentAlgorithmCandidateAsync(CoherenceCalculationFunction performCoherenceCalculation = null);
    }
}
