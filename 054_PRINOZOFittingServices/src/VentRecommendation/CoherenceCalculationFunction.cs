namespace PRINOZO.Fitting.Services.VentRecommendation
{
    using System.Collections.Generic;

    /// <summary>
    /// Computes the magnitude squared coherence between a playback stimulus and the microphone response to it.
    /// </summary>
    /// <param name="playbackStimulus">The playback stimulus.</param>
    /// <param name="microphoneResponse">The microphone response.</param>
    /// <returns>One coherence value per FFT bin.</returns>
    public delegate IReadOnlyList<double> CoherenceCalculationFunction(IReadOnlyList<double> playbackStimulus, IEnumerable<double> microphoneResponse);
}
