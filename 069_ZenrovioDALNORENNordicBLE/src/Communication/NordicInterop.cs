/*
 * Exception types for dongle failures. The base type carries an optional decoded error code and
 * raw code. The two subclasses add an ATT protocol code or a link-layer security manager code and
 * report only that code in their text.
 */
using Zenrovio.DALNOREN.NordicBLE.BLE;
using System;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public class NordicBLEException : Exception
    {
        /// <summary>
        /// Null when the message-only constructor was used. ToString appends the code only when it
        /// is set.
        /// </summary>
        public BLEErrorCodes? Error { get; }
        public int? RawErrorCode { get; }
        public NordicBLEException(string message, BLEErrorCodes code, int? rawErrorCode = null) : base(message)
        {
            Error = code;
            RawErrorCode = rawErrorCode;
        }
        public NordicBLEException(string message) : base(message)
        {
        }

        public override string ToString()
        {
            if (Error.HasValue)
            {
                return $"{base.ToString()}, Error Code: {Error}";
            }
            return base.ToString();
        }
    }
    public class AttProtocolException : NordicBLEException
    {
        public Serial.NordicByteProtocol.BluetoothAttributeProtocolErrorCode AttErrorCode { get; }

        /// <summary>
        /// Uses the message-only base constructor, so Error stays null. The ToString below returns
        /// only the ATT code, without the message or stack trace.
        /// </summary>
        public AttProtocolException(string message, Serial.NordicByteProtocol.BluetoothAttributeProtocolErrorCode attErrorCode) : base(message)
        {
            AttErrorCode = attErrorCode;
        }
        public override string ToString()
        {
            return $"Received ATT protocol error code {AttErrorCode}";
        }
    }
    public class SecurityManagerException : NordicBLEException
    {
        public BLELinkLayerErrorCodes SecurityManagerErrorCode { get; }

        /// <summary>
        /// Also leaves Error null. Its ToString reports only the security manager code.
        /// </summary>
        public SecurityManagerException(string message, BLELinkLayerErrorCodes smErrorCode) : base(message)
        {
            SecurityManagerErrorCode = smErrorCode;
        }
        public override string ToString()
        {
            return $"Received security manager error code {SecurityManagerErrorCode}";
        }
    }
}
