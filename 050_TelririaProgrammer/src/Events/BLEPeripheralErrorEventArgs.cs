using System;
using Telriria.Programmer.Core.RPC.Model;

namespace Telriria.Programmer.Events
{
	/// <summary>
	/// Event args for all discovery and BLE Connection success/error events.
	/// </summary>
	public class BLEPeripheralErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Error information if one happened.
		/// </summary>
        public BLEErrorType? Error { get; private set;}
        /// <summary>
        /// The internal error message of the underlying BLE library that is currently bridged.
        /// </summary>
        public string InternalErrorMessage { get;private set; }
		/// <summary>
		/// The internal error code of the underlying BLE library that is currently bridged.
		/// </summary>
		public string InternalErrorCode { get; private set; }

		/// <summary>
		/// A null error yields args with all three fields null, which is how success is reported.
		/// </summary>
		internal BLEPeripheralErrorEventArgs(ErrorMessage error)
		{
			Error = error?.ToBLEError();
			InternalErrorMessage = error?.InternalMessage;
			InternalErrorCode = error?.InternalCode;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BLEPeripheralErrorEventArgs"/> class.
		/// </summary>
		/// <param name="error">Error.</param>
		/// <param name="internalMessage">Internal message.</param>
		/// <param name="internalCode">Internal code.</param>
		public BLEPeripheralErrorEventArgs(BLEErrorType? error, string internalMessage, string internalCode)
		{
			Error = error;
			InternalErrorMessage = internalMessage;
			InternalErrorCode = internalCode;
		}
		
		/// <summary>
		/// Return a string with the current error status of the centralManager
		/// </summary>
		/// <returns>A string detailing any known error</returns>
		public override string ToString()
		{
            // GetValueOrDefault prints the enum's default value when no error type is set.
            return $"[Error if any: {Error.GetValueOrDefault()}; Internal error message: {InternalErrorMessage}; Error code: {InternalErrorCode}]";
		}
	}
}
