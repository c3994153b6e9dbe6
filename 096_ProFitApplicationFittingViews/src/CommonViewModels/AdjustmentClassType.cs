namespace ProFit.Application.FittingViews.CommonViewModels
{
	public enum AdjustmentClassType
	{
		/// <summary>
		/// No adjustment type, normal for base checks.
		/// </summary>
		None,

		SMNR,
		Quiet,
		Wind,
		Machine,
		Music,
		Directionality,
		DirectionalityTime,

		/// <summary>
		/// The E2E entries are separate from the entries without that suffix.
		/// </summary>
		WindE2E,
		MachineE2E,
		MusicE2E,
		DirectionalityE2E,

		SpatialAdaptation,
		MonauralNoiseReduction,
		BinauralNoiseReduction,
		TransientNoiseReduction,
		
		FastCompressorStrength,
		FrequencyTranslation,

		// 042 FittingViewsServices: the conflict prompts' names for the classes their callers pass; noise reduction
		DnnSpatialAdaptation = SpatialAdaptation,
		BinauralSpeechInNoiseGainReducer = BinauralNoiseReduction,
		NoiseReduction = 18,

		// the sound manager's comfort classes (AcousticAnalyzer)
		NoiseCleaner = 19,
		MusicClasses = 20,
		VoiceBooster = 21,
	}
}
