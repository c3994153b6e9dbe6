namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds
{
	/// <summary>
	/// Event identifiers in the connection class, matched against incoming message bytes, so
	/// renumbering breaks dispatch.
	/// </summary>
	public enum ConnectionEvent : byte
	{
		/// <summary>
		/// Result from calling Connection_Open
		/// </summary>
		ConnectionStatus      = 0x00,

		/// <summary>
		/// Reports the version information of the remote device.
		/// </summary>
		RemoteDeviceVersion   = 0x01,

		/// <summary>
		/// Reports the features of the remote device.
		/// </summary>
		RemoteDeviceFeatures  = 0x02,

		/// <summary>
		///  Received any time the connection is disconnected.
		/// </summary>
		Disconnected          = 0x04,
	}
}
