/*
 * Holds the spectra that a high-frequency speech input provider exposes: a spectrum definition, a
 * reference spectrum built from level values on that definition, and modeled spectra looked up by
 * key. Derived classes pass the data to the protected constructor and supply UpperCutoffFrequency.
 * The three properties are set only in the constructor and have no public setter.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation 
{
	public abstract class HighFrequencySpeechInputSpectrumProviderBase : IHighFrequencySpeechInputSpectrumProvider 
	{
		public abstract double UpperCutoffFrequency { get; }

		public SpectrumDefinition HighFrequencySpeechInputSpectrumDefinition { get; private set; }

		public Spectrum HighFrequencySpeechInputReferenceSpectrum { get; private set; }

		public IReadOnlyDictionary<ModeledHighFrequencySpeechInputSpectrumKey, Spectrum> ModeledHighFrequencySpeechInputSpectrumDictionary { get; private set; }

		protected HighFrequencySpeechInputSpectrumProviderBase(double[] referenceFrequencyLevels, SpectrumDefinition highFrequencySpeechInputSpectrumDefinition, IReadOnlyDictionary<ModeledHighFrequencySpeechInputSpectrumKey, Spectrum> modeledHighFrequencySpeechInputSpectrumDictionary) 
		{
			// All three guards run before any property is assigned, so a rejected argument leaves
			// no partly filled provider.
			referenceFrequencyLevels.ThrowIfNullOrEmpty(nameof(referenceFrequencyLevels));
			highFrequencySpeechInputSpectrumDefinition.ThrowIfNull(nameof(highFrequencySpeechInputSpectrumDefinition));
			modeledHighFrequencySpeechInputSpectrumDictionary.ThrowIfNullOrEmpty(nameof(modeledHighFrequencySpeechInputSpectrumDictionary));

			this.HighFrequencySpeechInputSpectrumDefinition = highFrequencySpeechInputSpectrumDefinition;
			// The reference spectrum pairs the raw levels with the same definition the property
			// exposes, so both describe one frequency grid.
			this.HighFrequencySpeechInputReferenceSpectrum = new Spectrum(referenceFrequencyLevels, highFrequencySpeechInputSpectrumDefinition);
			this.ModeledHighFrequencySpeechInputSpectrumDictionary = modeledHighFrequencySpeechInputSpectrumDictionary;
		}
	}
}
