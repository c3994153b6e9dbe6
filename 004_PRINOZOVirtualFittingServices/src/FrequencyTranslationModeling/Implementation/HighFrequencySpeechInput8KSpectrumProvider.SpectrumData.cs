/*
 * The static constructor runs once before the type is first used, and fills the three static
 * fields from the "8KSpeech" entry with one Read call deconstructed as a tuple.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;


namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation 
{
	public partial class HighFrequencySpeechInput8KSpectrumProvider : HighFrequencySpeechInputSpectrumProviderBase 
	{
		static HighFrequencySpeechInput8KSpectrumProvider() =>
			(referenceLevels, spectrumDefinition, highFrequencySpeechInputModeledData) = HighFrequencySpeechInputSpectrumData.Read("8KSpeech");
	}
}
