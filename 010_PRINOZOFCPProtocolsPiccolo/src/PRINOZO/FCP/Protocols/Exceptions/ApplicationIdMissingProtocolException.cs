/*
 * Exception that records the connection type and an optional application id alongside the message.
 * It carries both through serialization: GetObjectData writes them and the protected constructor
 * reads them back.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Protocols.Exceptions
{
    /// <inheritdoc />
    [Serializable]
    public class ApplicationIdMissingProtocolException : Exception
    {
        /// <summary>Gets the type of the connection.</summary>
        /// <value>The type of the connection.</value>
        public Type ConnectionType { get; }

        /// <summary>Gets the application identifier.</summary>
        /// <value>The identifier of the application.</value>
        public int? ApplicationId { get; }

        /// <inheritdoc />
        public ApplicationIdMissingProtocolException(string message, Type connectionType, int? applicationId, Exception innerException = null)
            : base(message, innerException)
        {
            // Both values are stored as given; connectionType is not checked for null.
            ConnectionType = connectionType;
            ApplicationId = applicationId;
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The keys come from nameof, so they must stay equal to the names read in the
            // serialization constructor. Renaming a property on only one side breaks
            // deserialization.
            info.AddValue(nameof(ApplicationId), ApplicationId);
            info.AddValue(nameof(ConnectionType), ConnectionType);
        }

        /// <inheritdoc />
        protected ApplicationIdMissingProtocolException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ConnectionType = (Type)info.GetValue(nameof(ConnectionType), typeof(Type));
            ApplicationId = (int?)info.GetValue(nameof(ApplicationId), typeof(int));
        }
    }
}
