/*
 * One-way WPF converter that maps a StreamingAccessory value to a pack URI string for that
 * accessory's image.
 */
namespace ProFit.Application.FittingViews.WirelessConfiguration.SlotBasedAccessoryViews
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	using PRINOZO.VirtualFitting.Features.Accessories;

	public class StreamingAccessoryToImagePathConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or any value that is not a StreamingAccessory gives null, so the bound image
			// stays empty.
			if (!(value is StreamingAccessory))
			{
				return null;
			}

			// Pack URI to the Images folder inside the ProFit.App assembly; each case appends a
			// file name to it.
			const string RootFolder = "pack://application:,,,/ProFit.App;Component/WirelessConfiguration/Images/";

			StreamingAccessory accessory = (StreamingAccessory)value;

			// None and any unlisted value also give null.
			switch (accessory)
			{
				case StreamingAccessory.None:
					return null;
				case StreamingAccessory.MultiFunctionAccessory:
					return RootFolder + "MFA.png";
				case StreamingAccessory.TVStreamer:
					return RootFolder + "ParisTVStreamer.png";
				case StreamingAccessory.MiniRemoteMic:
					return RootFolder + "MiniMic.png";
				case StreamingAccessory.NuanceTableMic:
					return RootFolder + "Nuance.png";
				default:
					return null;
			}
		}

		/// <summary>
		/// Converting back is not supported, so bindings must be one-way.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
