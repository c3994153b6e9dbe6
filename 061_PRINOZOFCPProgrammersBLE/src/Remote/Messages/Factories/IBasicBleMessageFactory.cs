using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories
{
	/// <summary>
	/// Creates message objects for the simplest types of messages, where the "builder" method
	/// takes no arguments to specialize the message.
	/// </summary>
	public interface IBasicBleMessageFactory
	{
		/// <summary>
		/// Create a specifc message object that has no custom data fields.
		/// <para/>
		/// It is intended for use when the message also has the properties from messages of
		/// type <see cref="IMessageBase"/>.
		/// </summary>
		public IMessageBase CreateBleMessageThatHasNoCustomData(
			IMessageType messageType,
			ErrorType errorType = ErrorType.None,
			string errorMessage = null);
	}
}
