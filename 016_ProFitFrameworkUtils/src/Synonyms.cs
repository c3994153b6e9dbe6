using System.Reflection;

namespace ProFit.Framework.Utils
{
	/// <summary>
	/// Synonyms refer to "common, alternate names for objects", not related to word synonyms.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum Synonyms
	{
		/// <summary>
		/// The name of the "Other Sounds" Sound Class.
		/// </summary>
		OtherSounds,

		/// <summary>
		/// Used for navigation bar (top row) tool tips for the "Other Sounds" (also known as "Mechanical Sounds") Sound Class.
		/// </summary>
		OtherSoundsNavBarToolTip,

		/// <summary>
		/// Used for pie chart tool tips on Sound Sliders, such as the Adaptive Precision wheel and Obrirex Success Auto Sound Sliders.
		/// </summary>
		OtherSoundsPieChartTooltip,

		/// <summary>
		/// The name of the "Normal" Sound Class.
		/// </summary>
		Normal,

		/// <summary>
		/// The name of Sound Class that targets speech processing.
		/// </summary>
		Speech,

		/// <summary>
		/// The name of Sound Class that allows mechanical sounds to come through.
		/// </summary>
		MechanicalSounds,

		/// <summary>
		/// A subdirectory that contains non-localized marketing images referenced by an
		///	updated file version 2 or higher Features XML (i.e., firmware major version 14 and higher)
		/// </summary>
		FeaturesMarketingImageKey,

		/// <summary>
		/// Real Ear Sound Therapy name
		/// </summary>
		RealEarName,

		/// <summary>
		/// Real Ear Sound Therapy hover text
		/// </summary>
		RealEarHoverText,

		/// <summary>
		/// Feedback Canceller name
		/// </summary>
		FeedbackCancellerName,

		/// <summary>
		/// Feedback Canceller hover text.
		/// </summary>
		FeedbackCancellerHoverText,

		/// <summary>
		/// Directional System name.
		/// </summary>
		DirectionalSystemName,

		/// <summary>
		/// Environment Adaptation (Nova Marketing Name).
		/// </summary>
		EnvironmentalAdaptation,

		/// <summary>
		/// Feedback Canceller long name.
		/// </summary>
		FeedbackCancellerLongName,

		/// <summary>
		/// Directional System name w/ Rolloff
		/// </summary>
		DirectionalSystemWithRolloffName,

		/// <summary>
		/// Capacitive Switch Name
		/// </summary>
		CapacitiveSwitchName,

		/// <summary>
		/// The 'Volume Control' Indicator Name
		/// </summary>
		IndicatorVolumeControlName,

		/// <summary>
		/// Base NoiseSystem name appended to platform capabilities returning name
		/// </summary>
		NoiseSystemNameBase,

		/// <summary>
		/// The standby indicator program name.
		/// </summary>
		StandByIndicator,

		/// <summary>
		/// The memory change indicator program name.
		/// </summary>
		MemoryChangeIndicator,

		/// <summary>
		/// The "Enable Medium Duration Push-and-Hold" label
		/// </summary>
		EnableMediumDurationPushAndHoldLabel,

		/// <summary>
		/// The "VoiceIQ" label.
		/// </summary>
		VoiceIQLabel,

		/// <summary>
		/// The "VoiceIQ:" label.
		/// </summary>
		VoiceIQLabelWithColon,

		/// <summary>
		/// The standby mute tool tip
		/// </summary>
		StandByMuteToolTip,

		/// <summary>
		/// The stream boost label.
		/// </summary>
		StreamBoostLabel,

		/// <summary>
		/// The monaural noise reduction label.
		/// </summary>
		MonauralNoiseReductionLabel,

		/// <summary>
		/// The binaural noise reduction label.
		/// </summary>
		BinauralNoiseReductionLabel,

		/// <summary>
		/// The warble tone label.
		/// </summary>
		WarbleTone,

		/// <summary>
		/// The "fast" compressor label
		/// </summary>
		FastCompressorLabel,

		// 065: the feedback canceller's name
		FeedbackCanceller = FeedbackCancellerName,

		// 096 (fitting views): names its sound classes and environment manager ask for: the noise
		// system's, the monaural noise reduction's; the mid-frequency management and the environment
		// manager (GetSynonym gives their dialog's title and their tab's caption)
		NoiseReductionPlus = NoiseSystemNameBase,
		MidFrequencyManagement = 36,
		NoiseReductionTomahawk = MonauralNoiseReductionLabel,
		AFI = FeedbackCancellerName,
		EnvironmentManager = 39,

		// 042 FittingViewsServices: the name of the streaming memory
		Streaming = StreamBoostLabel,

		// 096 Reports: the reports' spellings of the feedback canceller's name
		FCC = FeedbackCancellerName,
		FeedbackCanceler = FeedbackCancellerName,

		// 096 FittingSummary: the comfort class's name in the preset features' header, the directional system's
		Comfort_class = DirectionalSystemName,

		// 096 AcousticAnalyzer: the sound classes' names the acoustic analyzer asks for (the fast compressor's label;
		// spatial awareness the spatial adaptation header's text)
		Directionality = DirectionalSystemName,
		FastCompressorStrength = FastCompressorLabel,
		FastCompressionSpeed = FastCompressorLabel,
		SpatialAwareness = 44,
	}

}
