/*
 * Exception carrying the status code a Bluegiga device returned when a command's immediate reply
 * signalled failure; the protected constructor lets the runtime deserialize it.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
    [Serializable]
    public class BluegigaImmediateRequestErrorException : Exception
    {
        public int ErrorCode { get; }

        public BluegigaImmediateRequestErrorException(string message, int errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        protected BluegigaImmediateRequestErrorException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
