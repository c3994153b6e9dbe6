using Telriria.Programmer.Core.RPC.Model;

namespace Telriria.Programmer.Events
{
	/// <summary>
	/// Event launched when a characteristic on a peripheral changed its value. This could happen because a write or
	/// read operation was issued by the APP or because the characteristic notified us with an important update.
	/// </summary>
	public class BLECharacteristicValueChangedEventArgs : BLEPeripheralErrorEventArgs
	{
		/// <summary>
		/// True if the current instance is representing a write confirmation event. 
		/// </summary>
		public bool IsWriteResponse { get; internal set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="Telriria.Programmer.Events.BLECharacteristicValueChangedEventArgs"/> class.
		/// </summary>
		internal BLECharacteristicValueChangedEventArgs(ErrorMessage error) : base(error)
		{ }

		/// <summary>
		/// Success events are built with an explicit NoError code rather than a null error message.
		/// </summary>
		public BLECharacteristicValueChangedEventArgs(bool isWriteResponse) : base(new ErrorMessage()
		{
			ErrorCode = BLEErrorCode.NoError
		})
		{
			IsWriteResponse = isWriteResponse;
		}
	}
}
