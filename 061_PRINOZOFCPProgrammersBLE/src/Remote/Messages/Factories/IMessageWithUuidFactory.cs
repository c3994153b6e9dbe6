using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories
{
	/// <summary>
	/// Creates message objects for subclasses of <see cref="IMessageWithUuid"/>.
	/// </summary>
	public interface IMessageWithUuidFactory
	{
		/// <summary>
		/// Create a specifc message object that has fields from
		/// messages of type <see cref="IMessageWithUuid"/>.
		/// </summary>
		public IMessageWithUuid CreateBleMessageWithUuid(
			IMessageType messageType,
			Uuid uuid,
			ErrorType errorType = ErrorType.None,
			string errorMessage = null);
	}
}
