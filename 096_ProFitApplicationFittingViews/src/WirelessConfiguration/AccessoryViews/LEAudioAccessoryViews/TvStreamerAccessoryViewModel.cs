/*
 * List row for a TV streamer broadcasting to the hearing instruments. Each side's broadcast
 * device, or null, decides that side's pairing flag. Equality and hashing both use the same five
 * device fields per side. ToString gives a readable summary with each side's UniqueId.
 */
using System.Globalization;
using System.Windows.Input;
using PRINOZO.Fitting.Services.LEAudioDevice;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	public class TvStreamerAccessoryViewModel : LEAudioAccessoryItemViewModel
	{
		private readonly IReadOnlyPair<IBroadcastDevice> _bondedDevicesPerSide;

		public override bool IsLeftPaired => _bondedDevicesPerSide[FittingSide.Left] != null;

		public override bool IsRightPaired => _bondedDevicesPerSide[FittingSide.Right] != null;

		public override string AccessoryName => UITranslator.GetString(ProFitStringKeys.SSTR_PT_TV);

		public override string AccessoryTypeForDataTracking => "TVStreamer";

		public override string ImagePath => "pack://application:,,,/ProFit.App;Component/WirelessConfiguration/Images/AftonTVStreamer.png";

		public TvStreamerAccessoryViewModel(ICommand unpairingCommand, IReadOnlyPair<IBroadcastDevice> bondedDevicesPerSide)
			: base(bondedDevicesPerSide.SupportedSide, null, unpairingCommand)
		{
			_bondedDevicesPerSide = bondedDevicesPerSide;
		}

		/// <summary>
		/// Both null counts as equal, and one null as unequal. Otherwise DeviceIdentifier,
		/// VendorId, ProductId, ProductVersion and UniqueId must all match.
		/// </summary>
		private static bool CompareDevices(IBroadcastDevice d1, IBroadcastDevice d2)
		{
			if (d1 == null && d2 == null)
			{
				return true;
			}
			if (d1 == null || d2 == null)
			{
				return false;
			}
			if (d1.DeviceIdentifier.Equals(d2.DeviceIdentifier) && d1.VendorId == d2.VendorId && d1.ProductId == d2.ProductId && d1.ProductVersion == d2.ProductVersion)
			{
				return d1.UniqueId == d2.UniqueId;
			}
			return false;
		}

		private static int GetDeviceHashCode(IBroadcastDevice device)
		{
			if (device == null)
			{
				return 0;
			}
			// A null device hashes to 0. Otherwise each of the five compared fields is hashed,
			// multiplied by 397 and XORed together; multiplication applies before XOR.
			return device.DeviceIdentifier.GetHashCode() * 397 ^ device.VendorId.GetHashCode() * 397 ^ device.ProductId.GetHashCode() * 397 ^ device.ProductVersion.GetHashCode() * 397 ^ device.UniqueId.GetHashCode() * 397;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TvStreamerAccessoryViewModel tvStreamerAccessoryViewModel))
			{
				return false;
			}
			return CompareDevices(_bondedDevicesPerSide.Left, tvStreamerAccessoryViewModel._bondedDevicesPerSide.Left) && CompareDevices(_bondedDevicesPerSide.Right, tvStreamerAccessoryViewModel._bondedDevicesPerSide.Right);
		}

		public override int GetHashCode()
		{
			// Both sides are hashed the same way and combined with the base hash by XOR.
			return base.GetHashCode() ^ GetDeviceHashCode(_bondedDevicesPerSide.Left) ^ GetDeviceHashCode(_bondedDevicesPerSide.Right);
		}

		public override string ToString()
		{
			// UniqueId is formatted with the invariant culture, and an empty side shows as None.
			// Example: a left device with UniqueId 12 and no right device gives "name, Left: 12,
			// Right: None".
			string text = _bondedDevicesPerSide[FittingSide.Left]?.UniqueId.ToString(CultureInfo.InvariantCulture) ?? "None";
			string text2 = _bondedDevicesPerSide[FittingSide.Right]?.UniqueId.ToString(CultureInfo.InvariantCulture) ?? "None";
			return $"{AccessoryName}, Left: {text}, Right: {text2}";
		}
	}
}
