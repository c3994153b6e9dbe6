using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// Maps typed messages to serialized text and back, looking up the target type by message kind.
    /// </summary>
    public class MessageSerializer : IMessageSerializer
    {
        ISerializerWrapper _serializerWrapper;
        readonly ITypeAssociationProvider _typeAssociationProvider;
        readonly ICategorizedLogger _logger;

        /// <summary>
        /// The type association provider used to determine how to deserialize received messages.
        /// </summary>
        public ITypeAssociationProvider TypeAssociationProvider => _typeAssociationProvider;

        /// <summary>
        /// Creates a new <see cref="MessageSerializer"/> instance.
        /// </summary>
        /// <param name="logger">
        /// The logger to use for reporting messages to the diagnostics session.
        /// </param>
        /// <param name="typeAssociationProvider">
        /// The type association provider used by the serializer to
        /// determine how to deserialize received messages.
        /// </param>
        /// <param name="serializerWrapper">Serializer wrapper to use for serializing and deserializing messages</param>
        public MessageSerializer(ICategorizedLogger logger, ITypeAssociationProvider typeAssociationProvider, ISerializerWrapper serializerWrapper = null)
        {
            this._logger = logger.ThrowIfNull(nameof(logger));

            this._typeAssociationProvider = typeAssociationProvider.ThrowIfNull(nameof(typeAssociationProvider));

            // Falls back to the shared JSON wrapper when no wrapper is given.
            this._serializerWrapper = serializerWrapper ?? JsonSerializerWrapper.Common;
        }

        /// <summary>
        /// Creates a new <see cref="MessageSerializer"/> instance.
        /// </summary>
        /// <param name="logger">
        /// The logger to use for reporting messages to the diagnostics session.
        /// </param>
        /// <param name="supportedDeserializedMessageTypes">
        /// The set of types that can be deserialized by the serializer.
        /// </param>
        /// <remarks>
        /// Every type in 'deserializedMessageTypes' must have one or more
        /// <see cref="SupportsMessageTypeAttribute"/> attributes so the serializer
        /// knows which messages it can deserialize.
        /// </remarks>
        public MessageSerializer(ICategorizedLogger logger, IEnumerable<Type> supportedDeserializedMessageTypes)
            : this(logger, new TypeAssociationProvider(supportedDeserializedMessageTypes))
        {
        }

        /// <summary>
        /// Non-generic form of the generic overload below; the result is typed only as
        /// ITypedMessage.
        /// </summary>
        public Task<ITypedMessage> DeserializeAsync(ISerializedMessage serializedMessage)
        {
            return DeserializeAsync<ITypedMessage>(serializedMessage);
        }

        /// <summary>
        /// Throws ArgumentException when the message kind has no registered type, and
        /// InvalidCastException when the registered type is not a T.
        /// </summary>
        public async Task<T> DeserializeAsync<T>(ISerializedMessage serializedMessage)
            where T : ITypedMessage
        {
            serializedMessage.ThrowIfNull(nameof(serializedMessage));

            _logger.Debug(FormattableString.Invariant($"{nameof(MessageSerializer)}: Deserializing message of type {serializedMessage.MessageType}"));
            
            // The lookup goes through the IMessageType equality of the dictionary keys, so the
            // message kind must compare equal to a registered key.
            if (!_typeAssociationProvider.TryGetMessageType(serializedMessage.MessageType, out Type associatedMessageType))
            {
                throw new ArgumentException(FormattableString.Invariant($"Serialization for {serializedMessage.MessageType} is not supported by this serializer."), nameof(serializedMessage));
            }

            string deserializeString = serializedMessage.Data;
            // Empty or whitespace-only data becomes an empty JSON object, so the type's defaults
            // are used instead of the JSON reader failing on empty input.
            if (string.IsNullOrWhiteSpace(deserializeString))
            {
                deserializeString = "{}";
            }

            T typedMessage = (T)await _serializerWrapper.DeserializeFromStringAsync(deserializeString, associatedMessageType).ConfigureAwait(false);
            // The message kind is copied from the envelope, so it wins over any kind value stored
            // in the JSON body.
            typedMessage.MessageType = serializedMessage.MessageType;

            return typedMessage;
        }

        /// <summary>
        /// Throws on a null message; the kind stays beside the data and is never taken from the
        /// JSON text.
        /// </summary>
        public async Task<ISerializedMessage> SerializeAsync(ITypedMessage typedMessage)
        {
            typedMessage.ThrowIfNull(nameof(typedMessage));

            _logger.Debug(FormattableString.Invariant($"{nameof(MessageSerializer)}: Serializing message of type {typedMessage.MessageType}"));

            string serializedString = await _serializerWrapper.SerializeToStringAsync(typedMessage).ConfigureAwait(false);

            return new SerializedMessage(typedMessage.MessageType, serializedString);
        }
    }
}
