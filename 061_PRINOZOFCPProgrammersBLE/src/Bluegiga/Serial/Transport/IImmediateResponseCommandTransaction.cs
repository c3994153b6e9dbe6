using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
	// we use an interface because each command's request/response has multiple result codes;
	// there is no way of knowing which results the caller should expect for a given command.
	public interface IImmediateResponseCommandTransaction
	{
		/// <summary>
		/// Returned by peripheral as an immediate response to a command request.
		/// Facilitates understanding of errors.  If the value is zero the call is considered "successful" or "complete".
		/// </summary>
		public int ImmediateReturnCode { get; }

		/// <summary>
		/// Any additional payload included in the response message (empty if unspecified).
		/// </summary>
		public ReadOnlyMemory<byte> OptionalImmediateResponsePayload { get; }
	}
}
