namespace ProFit.Application.FittingViews.WirelessConfiguration.SlotBasedAccessoryViews
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	using PRINOZO.VirtualFitting.Features.Accessories;

	using ProFit.Framework.Components;

	using ProFitStringEnums;

	/// <summary>
	/// Turns a pairing model, a slot view model or a bare StreamingAccessory value into the
	/// accessory's display name.
	/// </summary>
	public class StreamingAccessoryToDisplayStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// First try to cast the passed in value as an AccessoryPairingModel
			var accessoryPairingModel = value as AccessoryPairingModel;

			if (accessoryPairingModel != null)
			{
				// Since we have an AccessoryPairingModel, simply cast the value of the StreamingAccessory property and move on
				value = accessoryPairingModel.StreamingAccessory;
			}
			else
			{
				// The value wasn't an AccessoryPairingModel, try casting it as an AccessorySlotViewModel
				var accessorySlotViewModel = value as AccessorySlotViewModel;

				if (accessorySlotViewModel != null)
				{
					// We have an AccessorySlotViewModel, grab the StreamingAccessory value from the PairedAccessory (if it exists)
					value = accessorySlotViewModel.PairedAccessory?.StreamingAccessory ?? StreamingAccessory.None;
				}
			}

			// At this point, we should have an actual value from a StreamingAccessory enum value.
			// Anything else has no display string
			if (!(value is StreamingAccessory accessory))
			{
				// Null and any other type give an empty string, so a bound text shows blank
				// instead of failing.
				return string.Empty;
			}

			switch (accessory)
			{
				case StreamingAccessory.None:
					// Unlike the other names this text is not passed through UITranslator, so it
					// shows untranslated.
					return "Unpaired";
				case StreamingAccessory.MultiFunctionAccessory:
					return UITranslator.GetString(ProFitStringKeys.AccessoryViewModel_AccessoryName_MobileFMAdapter);
				case StreamingAccessory.TVStreamer:
					return UITranslator.GetString(ProFitStringKeys.AccessoryViewModel_AccessoryName_ParisTvStreamer);
				case StreamingAccessory.MiniRemoteMic:
					return UITranslator.GetString(ProFitStringKeys.AccessoryViewModel_AccessoryName_MiniMic);
				case StreamingAccessory.NuanceTableMic:
					return UITranslator.GetString(ProFitStringKeys.AccessoryViewModel_AccessoryName_Nuance);
				// An enum value not listed here shows blank; a new accessory needs its own case.
				default:
					return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
