/*
 * List row for a remote control bonded to the hearing instruments. Each side's bonded device, or
 * null, decides that side's pairing flag. Equality compares devices side by side through
 * StreamingMicAccessoryViewModel.CompareDevices, so two rows are equal when each side holds
 * devices with the same UniqueId, or holds none.
 */
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.LEAudioDevice;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	public class RemoteControlAccessoryItemViewModel : LEAudioAccessoryItemViewModel
	{
		private readonly IReadOnlyPair<IBondedDevice> _bondedDevicesPerSide;

		public override bool IsLeftPaired => _bondedDevicesPerSide[FittingSide.Left] != null;

		public override bool IsRightPaired => _bondedDevicesPerSide[FittingSide.Right] != null;

		public override string AccessoryName => UITranslator.GetString(ProFitStringKeys.STR_PT_REMOTE_CONTROL_SHORT);

		public override string AccessoryTypeForDataTracking => "RemoteControl";

		public override string ImagePath => "pack://application:,,,/ProFit.App;Component/WirelessConfiguration/Images/Starlink2.0Remote.png";

		public RemoteControlAccessoryItemViewModel(ICommand unpairingCommand, IReadOnlyPair<IBondedDevice> bondedDevicesPerSide)
			: base(bondedDevicesPerSide.SupportedSide, null, unpairingCommand)
		{
			_bondedDevicesPerSide = bondedDevicesPerSide;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is RemoteControlAccessoryItemViewModel remoteControlAccessoryItemViewModel))
			{
				return false;
			}
			return StreamingMicAccessoryViewModel.CompareDevices(_bondedDevicesPerSide.Left, remoteControlAccessoryItemViewModel._bondedDevicesPerSide.Left) && StreamingMicAccessoryViewModel.CompareDevices(_bondedDevicesPerSide.Right, remoteControlAccessoryItemViewModel._bondedDevicesPerSide.Right);
		}

		public override int GetHashCode()
		{
			// Multiplication binds tighter than XOR, so only the right device's hash is multiplied
			// by 397. A missing device contributes 0.
			return base.GetHashCode() ^ (_bondedDevicesPerSide.Left?.GetHashCode() ?? 0) ^ (_bondedDevicesPerSide.Right?.GetHashCode() ?? 0) * 397;
		}
	}
}
