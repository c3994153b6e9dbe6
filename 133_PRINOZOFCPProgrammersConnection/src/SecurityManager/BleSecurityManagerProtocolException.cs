using System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Wraps a BluetoothGattCommunicationStatus that is not Success
    /// </summary>
    public class BleSecurityManagerProtocolException : Exception
    {
        /// <summary>
        /// Wraps a BluetoothGattCommunicationStatus that is not Success
        /// </summary>
        public BleSecurityManagerProtocolException(string message, int errorCode, Exception? innerException = null)
            : base(message, innerException)
        {
            // ErrorCode carries the raw status value; the message alone does not preserve it.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor used during de-serialization, declared to support BinaryFormatter usage.
        /// </summary>
        protected BleSecurityManagerProtocolException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// BluetoothGatt communication status value, the error code, returned from the CommunicationStatus property on the async result.
        /// </summary>
        public int ErrorCode { get; }
    }
}
