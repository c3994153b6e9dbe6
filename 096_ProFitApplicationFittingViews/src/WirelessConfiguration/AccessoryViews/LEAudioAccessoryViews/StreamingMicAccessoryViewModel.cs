/*
 * List row for a streaming microphone bonded to the hearing instruments. Its name, tracking type
 * and image follow the bonded device category: remote microphone is checked before microphone pod,
 * with a generic fallback. Each side's bonded device, or null, decides that side's pairing flag.
 * CompareDevices is shared with the remote control row for equality.
 */
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.LEAudioDevice;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	public class StreamingMicAccessoryViewModel : LEAudioAccessoryItemViewModel
	{
		private readonly IReadOnlyPair<IBondedDevice> _bondedDevicesPerSide;

		public override bool IsLeftPaired => _bondedDevicesPerSide[FittingSide.Left] != null;

		public override bool IsRightPaired => _bondedDevicesPerSide[FittingSide.Right] != null;

		/// <summary>
		/// Either evaluates the converter over the per-side devices. The test itself treats a null
		/// device as no match.
		/// </summary>
		private bool IsRemoteMic => _bondedDevicesPerSide.Either((SideConverter<IBondedDevice, bool>)((IBondedDevice dev, Side _) => dev != null && dev.DeviceCategory == BondedDeviceCategory.RemoteMicrophone));

		private bool IsTableMic => _bondedDevicesPerSide.Either((SideConverter<IBondedDevice, bool>)((IBondedDevice dev, Side _) => dev != null && dev.DeviceCategory == BondedDeviceCategory.MicrophonePod));

		public override string AccessoryName
		{
			get
			{
				// Remote mic is tested first. If one side has a remote mic and the other a
				// microphone pod, the row is named as a remote mic.
				if (IsRemoteMic)
				{
					return UITranslator.GetString(ProFitStringKeys.SSTR_PT_REMOTE_MIC);
				}
				if (IsTableMic)
				{
					return UITranslator.GetString(ProFitStringKeys.SSTR_PT_TABLE_MIC);
				}
				return UITranslator.GetString(ProFitStringKeys.SSTR_PT_ACCESSORY);
			}
		}

		public override string AccessoryTypeForDataTracking
		{
			get
			{
				// Follows the same order as AccessoryName, so the tracked type and the shown name
				// always agree.
				if (IsRemoteMic)
				{
					return "RemoteMic";
				}
				if (IsTableMic)
				{
					return "TableMic";
				}
				return "UnknownMic";
			}
		}

		public override string ImagePath
		{
			get
			{
				if (IsRemoteMic)
				{
					return "pack://application:,,,/ProFit.App;Component/WirelessConfiguration/Images/BlaineRemoteMic.png";
				}
				if (IsTableMic)
				{
					return "pack://application:,,,/ProFit.App;Component/WirelessConfiguration/Images/BlaineNuance.png";
				}
				// Neither category matched, so no image path is given.
				return string.Empty;
			}
		}

		public StreamingMicAccessoryViewModel(ICommand unpairingCommand, IReadOnlyPair<IBondedDevice> bondedDevicesPerSide)
			: base(bondedDevicesPerSide.SupportedSide, null, unpairingCommand)
		{
			_bondedDevicesPerSide = bondedDevicesPerSide;
		}

		/// <summary>
		/// Two missing devices are equal, and one missing device is not. Otherwise only UniqueId is
		/// compared.
		/// </summary>
		internal static bool CompareDevices(IBondedDevice d1, IBondedDevice d2)
		{
			if (d1 == null && d2 == null)
			{
				return true;
			}
			if (d1 == null || d2 == null)
			{
				return false;
			}
			return d1.UniqueId == d2.UniqueId;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is StreamingMicAccessoryViewModel streamingMicAccessoryViewModel))
			{
				return false;
			}
			// Both sides must match. Example: equal left devices but a right device on only one
			// row gives false.
			return CompareDevices(_bondedDevicesPerSide.Left, streamingMicAccessoryViewModel._bondedDevicesPerSide.Left) && CompareDevices(_bondedDevicesPerSide.Right, streamingMicAccessoryViewModel._bondedDevicesPerSide.Right);
		}

		public override int GetHashCode()
		{
			// Only the right device's hash is scaled by 397, because multiplication binds before
			// XOR.
			return base.GetHashCode() ^ (_bondedDevicesPerSide.Left?.GetHashCode() ?? 0) ^ (_bondedDevicesPerSide.Right?.GetHashCode() ?? 0) * 397;
		}
	}
}
