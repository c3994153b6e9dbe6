/*
 * Connected device information message that holds one entry per side, left and right.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
	public interface IGetConnectedDeviceInformationMessage : IMessageBase
	{
		public ConnectedSingleDeviceInformation Left { get; set; }
		public ConnectedSingleDeviceInformation Right { get; set; }
	}
}
