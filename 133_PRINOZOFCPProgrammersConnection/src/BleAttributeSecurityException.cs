/*
 * An exception that carries an attribute protocol error code and the UUID of the attribute it
 * concerns, beside the usual message and optional inner exception.
 */
using System;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.Connection
{
    public class BleAttributeSecurityException : Exception
    {
        /// <summary>
        /// The message defaults to an empty string and the inner exception to null, and both go
        /// straight to the base Exception.
        /// </summary>
        public BleAttributeSecurityException(BluetoothAttributeProtocolErrorCode attributeErrorCode, Uuid secureAttributeUuid, string message = "", Exception innerException = null) : base(message, innerException)
        {
            SecureAttributeUuid = secureAttributeUuid;
            AttributeProtocolErrorCode = attributeErrorCode;
        }

        public Uuid SecureAttributeUuid { get; }

        public BluetoothAttributeProtocolErrorCode AttributeProtocolErrorCode { get; }
    }
}
