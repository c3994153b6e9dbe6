/*
 * Exception for an error reported by the remote side of BLE communication. It keeps the remote
 * error type and message as properties and folds both into the base message as "type : message"
 * with invariant formatting. Binary serialization writes and reads both properties under fixed
 * names, so the serialization constructor and GetObjectData must keep using the same keys.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
    [Serializable]
    public class RemoteBleCommunicationErrorException : Exception
    {
        /// <summary>
        /// The error code of the remote error.
        /// </summary>
        public ErrorType RemoteErrorType { get; }

        /// <summary>
        /// The error message of the remote error.
        /// </summary>
        public string RemoteErrorMessage { get; }

        #region Serialization.

        /// <summary>
        /// The parameterless constructor leaves RemoteErrorType at its default value and
        /// RemoteErrorMessage null.
        /// </summary>
        public RemoteBleCommunicationErrorException() : base()
        {
        }

        public RemoteBleCommunicationErrorException(ErrorType remoteErrorType, string remoteErrorMessage) : 
            this(remoteErrorType, remoteErrorMessage, null)
        {
        }

        public RemoteBleCommunicationErrorException(ErrorType remoteErrorType, string remoteErrorMessage, Exception innerException) : 
            base(FormattableString.Invariant($"{remoteErrorType} : {remoteErrorMessage}"), innerException)
        {
            RemoteErrorType = remoteErrorType;
            RemoteErrorMessage = remoteErrorMessage;
        }

        protected RemoteBleCommunicationErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext) : 
            base(serializationInfo, streamingContext)
        {
            RemoteErrorType = (ErrorType)serializationInfo.GetValue("RemoteErrorType", typeof(ErrorType));
            RemoteErrorMessage = serializationInfo.GetString("RemoteErrorMessage");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first so the base serialization constructor can restore Message
            // and InnerException.
            base.GetObjectData(info, context);
            info.AddValue("RemoteErrorType", RemoteErrorType, typeof(ErrorType));
            info.AddValue("RemoteErrorMessage", RemoteErrorMessage);
        }

        #endregion
    }
}
