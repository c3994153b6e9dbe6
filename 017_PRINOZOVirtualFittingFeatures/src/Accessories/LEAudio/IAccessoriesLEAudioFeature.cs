/*
 * Defines the LE Audio accessories feature on top of the general BLE accessories contract and
 * IFeature. Equalizer and microphone attenuation adjustments are grouped by streaming source:
 * unicast, broadcast, TV streamer, phone and other. Broadcast auto start/stop, the
 * favourite-button action and a sleep-monitor mic reduction are further adjustments.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.LEAudio
{
	/// <summary>
	/// Definition of the parameters used in the Bluetooth LE Audio Accessories feature.
	/// </summary>
	public interface IAccessoriesLEAudioFeature : IBleAccessoriesFeature, IFeature
	{
		IAdjustment<AccessoryEqualizerPosition> ZenrovioUnicastEqualizerAdjustment { get; }

		IAdjustment<MicrophoneLevel> ZenrovioUnicastMicrophoneAttenuationLevelAdjustment { get; }

		IAdjustment<AccessoryEqualizerPosition> BroadcastEqualizerAdjustment { get; }

		IAdjustment<MicrophoneLevel> BroadcastMicrophoneAttenuationLevelAdjustment { get; }

		IAdjustment<AccessoryEqualizerPosition> TVStreamerEqualizerAdjustment { get; }

		IAdjustment<BroadcastAutoStartStopPosition> BroadcastAutoStartStopAdjustment { get; }

		IAdjustment<AccessoryEqualizerPosition> PhoneStreamingEqualizerAdjustment { get; }

		IAdjustment<AccessoryEqualizerPosition> OtherEqualizerAdjustment { get; }

		IAdjustment<MicrophoneLevel> OtherMicrophoneAttenuationLevelAdjustment { get; }

		IAdjustment<FavoriteButtonAction> FavoriteButtonActionAdjustment { get; }

		IAdjustment<MicrophoneLevel> SleepMonitorMicReductionAdjustment { get; }

		/// <summary>
		/// Unlike the adjustments above, this is an operation; calling it triggers best-fit rule
		/// application for this feature.
		/// </summary>
		void ApplyBestFitRules();
	}
}
