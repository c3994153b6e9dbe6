namespace PRINOZO.Fitting.Services.VentRecommendation
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common.ComponentFramework.Data;

    /// <summary>
    /// Provides the measured data the vent recommendation algorithm runs on.
    /// </summary>
    public interface IVentRecommendationDataProvider
    {
        /// <summary>
        /// Gets the stimulus played by the feedback canceller calibration.
        /// </summary>
        Task<IReadOnlyList<double>> GetFeedbackCancellerStimulusAsync();

        /// <summary>
        /// Gets the omni microphone's response to the feedback canceller stimulus.
        /// </summary>
        Task<IReadOnlyList<double>> GetMicrophoneResponseToFeedbackCancellerStimulusAsync();

        /// <summary>
        /// Gets the maximum stable gain spectrum.
        /// </summary>
        Spectrum GetMaxStableGain();
    }
}
