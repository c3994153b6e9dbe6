namespace PRINOZO.FCP.Programmers.BLE.Remote
{
	/// <summary>
	/// Enumeration of all BLE event MESSAGE types; i.e. the members of this specific enum
	/// are not pre-cursors to response messages (such as is the case for <see cref="BleRequestOrResponse"/>).
	/// </summary>
	public enum BleEvent
	{
		/// <summary>
		/// Sent when a subscribed characteristic's value changes.
		/// </summary>
		CharacteristicNotification,
		/// <summary>
		/// Sent when the remote device connects.
		/// </summary>
		Connected,
		/// <summary>
		/// Sent when the remote device disconnects.
		/// </summary>
		Disconnected,
	}
}
