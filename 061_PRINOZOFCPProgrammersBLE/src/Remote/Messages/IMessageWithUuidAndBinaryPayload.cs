using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
	/// <summary>
	/// A message with a message type specialized to write values to characteristics of
	/// a remote device.
	/// </summary>
	public interface IMessageWithUuidAndBinaryPayload : IMessageWithUuid
	{
		/// <summary>
		/// Raw bytes to write or the bytes received.
		/// </summary>
		public IEnumerable<byte> Payload { get; set; }
	}
}
