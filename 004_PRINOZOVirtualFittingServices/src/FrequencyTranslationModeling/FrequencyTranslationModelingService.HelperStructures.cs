using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling
{
    /// <summary>
    /// Provides an interface to a provider of the high frequency
    /// speech input spectrum. This is conceptually equivalent to the HiFromHigh.mat file
    /// provided by the custom modeling service (example usage)
    /// </summary>
    public interface IHighFrequencySpeechInputSpectrumProvider
    {
        /// <summary>
        /// Gets the spectrum definition
        /// </summary>
        SpectrumDefinition HighFrequencySpeechInputSpectrumDefinition { get; }

        /// <summary>
        /// Gets the spectrum representing the reference input spectrum
        /// </summary>
        Spectrum HighFrequencySpeechInputReferenceSpectrum { get; }

        /// <summary>
        /// Gets a dictionary to modeled inputs spectra keyed by ModeledHighFrequencySpeechInputSpectrumKey
        /// </summary>
        IReadOnlyDictionary<ModeledHighFrequencySpeechInputSpectrumKey, Spectrum> ModeledHighFrequencySpeechInputSpectrumDictionary { get; }

        /// <summary>
        /// Gets the upper cutoff frequency (Hz)
        /// </summary>
        double UpperCutoffFrequency { get; }
    }
}
