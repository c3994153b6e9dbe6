namespace PRINOZO.FCP.Programmers.BLE.Remote
{
	/// <summary>
	/// Enumeration of BLE request and response MESSAGE TYPES.
	/// </summary>
	public enum BleRequestOrResponse
	{
		/// <summary>
		/// Requests the MTU and services of both the left and right devices.
		/// </summary>
		GetConnectedDeviceInformation,
		
		/// <response cref="ReadFromCharacteristicResponse"/>
		ReadFromCharacteristic,

		/// <response cref="WriteToCharacteristicResponse"/>
		WriteToCharacteristic,

		/// <response cref="WriteToCharacteristicResponse"/>
		WriteToCharacteristicWithResponse,

		/// <response cref="SubscribeToCharacteristicResponse"/>
		SubscribeToCharacteristicNotifications,
	}
}
