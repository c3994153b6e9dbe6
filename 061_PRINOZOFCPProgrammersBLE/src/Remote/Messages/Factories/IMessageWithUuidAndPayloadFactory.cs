using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories
{
	/// <summary>
	/// Creates message objects for subclasses of <see cref="IMessageWithUuidAndBinaryPayload"/>.
	/// </summary>
	public interface IMessageWithUuidAndPayloadFactory
	{
		/// <summary>
		/// Create a specifc message object that has fields from
		/// messages of type <see cref="IMessageWithUuidAndBinaryPayload"/>.
		/// </summary>
		public IMessageWithUuidAndBinaryPayload CreateBleMessageWithUuidAndPayload(
			IMessageType messageType,
			Uuid uuid,
			IEnumerable<byte> payload,
			ErrorType errorType = ErrorType.None,
			string errorMessage = null);
	}
}
