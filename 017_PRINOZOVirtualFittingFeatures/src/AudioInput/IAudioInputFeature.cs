using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
	/// <summary>
	/// Definition of the parameters used in the Audio Input feature.
	/// </summary>
	public interface IAudioInputFeature :
		IHasFeaturePresets<IAudioInputFeaturePreset>,
		IFeature
	{
		/// <summary>
		/// Ear-to-ear GMR activation, shared by all presets rather than set per memory.
		/// </summary>
		IAdjustment<bool> GMRActiveE2E { get; }

		IAdjustment<TelephoneReleaseTime> TelephoneReleaseTime { get; }
	}

	/// <summary>
	/// Definition of the parameters used in the Audio Input preset feature.
	/// </summary>
	public interface IAudioInputFeaturePreset :
		IFeaturePreset,
		IHasPresetIndex
	{
		/// <summary>
		/// Read-only here; derived from other settings rather than set directly.
		/// </summary>
		IReadOnlyAdjustment<SignalConfigurationMode> SignalConfigurationMode { get; }

		/// <summary>
		/// Attenuation of the aid microphone during coil or phone streaming, set per memory.
		/// </summary>
		IAdjustment<TelecoilAndMicrophoneAttenuationLevel> Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation { get; }

		IReadOnlyAdjustment<PhoneStreamingMode> Ear2EarPhoneStreamingMode { get; }
	}
}
