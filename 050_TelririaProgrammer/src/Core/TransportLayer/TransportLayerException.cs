/*
 * Exception carrying a TransportLayerExceptionCode. The code is stored under the key
 * exception_type when serialized and read back by the protected deserialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Telriria.Programmer.Core.TransportLayer
{
    internal class TransportLayerException : Exception
    {
        private TransportLayerExceptionCode exceptionCode;

        public TransportLayerException(TransportLayerExceptionCode exceptionType_) : base()
        {
            exceptionCode = exceptionType_;
        }

        protected TransportLayerException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            // The key must match the one written in GetObjectData, or deserialization cannot find
            // the stored code.
            exceptionCode = (TransportLayerExceptionCode)info.GetValue("exception_type", typeof(TransportLayerExceptionCode));
        }

        public new void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Adds the code first and then the base exception's data, under the same key the
            // constructor reads.
            info.AddValue("exception_type", exceptionCode, typeof(TransportLayerExceptionCode));
            base.GetObjectData(info, context);
        }

        public TransportLayerExceptionCode GetExceptionType()
        {
            return exceptionCode;
        }
    }
}
