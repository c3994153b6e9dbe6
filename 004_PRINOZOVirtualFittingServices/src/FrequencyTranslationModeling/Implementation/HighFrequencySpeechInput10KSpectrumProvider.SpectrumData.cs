/*
 * The static constructor runs once before the type is first used, and fills the three static
 * fields from the "10KSpeech" entry with one Read call deconstructed as a tuple.
 */
namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation
{
    /// <summary>
    /// Provides default spectrum for high-frequency speech: 10KSpeech
    /// </summary>
    public partial class HighFrequencySpeechInput10KSpectrumProvider : HighFrequencySpeechInputSpectrumProviderBase
    {
        static HighFrequencySpeechInput10KSpectrumProvider() =>
            (referenceLevels, spectrumDefinition, highFrequencySpeechInputModeledData) = HighFrequencySpeechInputSpectrumData.Read("10KSpeech");
    }
}
