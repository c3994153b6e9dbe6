/*
 * Exposes a non-pairable BLE accessory's favourite-button action and the aid's microphone level
 * during three kinds of streaming, each as an adjustable value.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
	public interface IBleNonPairableAccessoriesSubFeature
	{
		IAdjustment<FavoriteButtonAction> FavoriteButtonAction { get; }

		IAdjustment<MicrophoneLevel> AidMicrophoneLevelDuringStreaming { get; }

		IAdjustment<MicrophoneLevel> AidMicrophoneLevelDuringNuanceStreaming { get; }

		IAdjustment<MicrophoneLevel> AidMicrophoneLevelDuringPhoneStreaming { get; }
	}
}
