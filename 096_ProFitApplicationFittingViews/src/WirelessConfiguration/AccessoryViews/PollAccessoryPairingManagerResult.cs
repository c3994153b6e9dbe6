/*
 * Immutable result of polling one side for accessory pairing; the constructor sets its values
 * once.
 */
namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews
{
	using PRINOZO.Common.ComponentFramework.Data;
	using PRINOZO.VirtualFitting.Features.Accessories;

	public class PollAccessoryPairingManagerResult
	{
		public PollAccessoryPairingManagerResult(Side checkedSide, bool success, string accessoryType)
		{
			this.SideThatWasChecked = checkedSide;
			this.Success = success;
			this.AccessoryType = accessoryType;
		}

		/// <summary>
		/// The side the poll ran against; Success and AccessoryType describe the outcome for that
		/// side.
		/// </summary>
		public Side SideThatWasChecked { get; }
		
		public bool Success { get; }

		public string AccessoryType { get; }

		public IBluetoothStreamingAccessory NewStreamingAccessory { get; }

		public IBluetoothRemoteAccessory NewRemoteAccessory { get; }
	}
}
