namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds
{
	/// <summary>
	/// Event identifiers in the GATT client class. The values are wire codes and are not
	/// contiguous, since 0x03 has no member.
	/// </summary>
	public enum GattClientEvent : byte
	{
		/// <summary>
		/// Confirmation that a characteristic indication was received by the remote device.
		/// </summary>
		IndicationAcknowledged = 0x00,
		/// <summary>
		///  Received after GATT Procedure has completed.
		/// This may or may not have been successful.
		/// </summary>
		ProcedureComplete      = 0x01,
		/// <summary>
		/// Reported for each attribute group found during service discovery.
		/// </summary>
		AttributeGroupFound   = 0x02,
		/// <summary>
		/// Reported for each entry found during descriptor discovery.
		/// </summary>
		FindInformationFound  = 0x04,
		/// <summary>
		/// Carries an attribute value that was read, notified or indicated.
		/// </summary>
		AttributeValue        = 0x05,
	}
}
