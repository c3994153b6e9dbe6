using System;
using System.Runtime.Serialization;
using Telriria.Programmer.Core.RPC.Model;

namespace Telriria.Programmer.Core
{
	/// <summary>
	/// General purpose C# exception raised by the Telriria A1 Programmer library.
	/// When managing an exception raised by the BLE plugin API, by default, the <see cref="TelririaProgrammerBluetoothException"/> exception will be raised.<br/>
	/// This exception provides all the APIs available in the standard <see cref="System.Exception"/> exception plus an access to the the error code provided by
	/// the internal BLE Plugin API from the <see cref="TelririaProgrammerBluetoothException.InternalErrorCode"/> property.
	/// </summary>
	[Serializable]
	public sealed class TelririaProgrammerBluetoothException : TelririaProgrammerException
	{
		/// <summary>
		/// Gets the error type that lead to an exception to be raised.
		/// </summary>
		/// <value>The error provided by the BLE Plugin API.</value>
		public BLEErrorType Error { get; }
		
		/// <summary>
		/// Gets the internal error message sent by the underlying BLE Plugin API.
		/// </summary>
		/// <value>The internal error message.</value>
		public string InternalErrorMessage { get; }
		
		/// <summary>
		/// Gets the internal error code sent by the underlying BLE Plugin API.
		/// </summary>
		/// <value>The internal error code.</value>
		public string InternalErrorCode { get; }

		/// <summary>
		/// Value throws if the error code has no matching error type.
		/// </summary>
		internal TelririaProgrammerBluetoothException(ErrorMessage errorMessage)
			: this(RPCModelsConversionUtilities.GetErrorTypeFromErrorCode(errorMessage.ErrorCode).Value, errorMessage.InternalMessage, errorMessage.InternalCode)
		{
		}

		internal TelririaProgrammerBluetoothException(BLEErrorType error)
			: this(error, null, null, null)
		{
		}

		internal TelririaProgrammerBluetoothException(BLEErrorType error, string message)
			: this(error, null, null, message)
		{
		}

		/// <summary>
		/// Without an explicit message, the message names the error type.
		/// </summary>
		internal TelririaProgrammerBluetoothException(BLEErrorType error, string errorMessage, string errorCode):
			this(error, errorMessage, errorCode, $"Exception generated an error of type: {error}")
		{ }

		internal TelririaProgrammerBluetoothException(BLEErrorType error, string errorMessage, string errorCode, string message) : base(message)
		{
			Error = error;
			InternalErrorCode = errorCode;
			InternalErrorMessage = errorMessage;
		}

		/// <summary>
		/// Stores the three extra fields under keys that the serialization constructor reads back;
		/// the key names must stay identical in both places.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("error", Error);
			info.AddValue("error_code", InternalErrorCode);
			info.AddValue("error_message", InternalErrorMessage);
		}


		TelririaProgrammerBluetoothException(SerializationInfo info, StreamingContext ctx)
			: base(info, ctx)
		{
			Error = (BLEErrorType) info.GetValue("error", typeof(BLEErrorType));
			InternalErrorCode = info.GetString("error_code");
			InternalErrorMessage = info.GetString("error_message");
		}
	}
}
