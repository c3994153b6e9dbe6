/*
 * Builds a lookup from message types to the .NET types that implement them, reading the
 * SupportsMessageTypeAttribute instances on each supplied type. The map is filled only in the
 * constructor and is then read by GetMessageType and TryGetMessageType. Lookups depend on the
 * key's Equals and GetHashCode.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    public class TypeAssociationProvider : ITypeAssociationProvider
    {
        readonly Dictionary<IMessageType, Type> _messageTypeDictionary;

        /// <summary>
        /// Both properties return array copies, so callers cannot change the map through them.
        /// </summary>
        public IEnumerable<Type> SupportedTypes => _messageTypeDictionary.Values.ToArray();

        public IEnumerable<IMessageType> SupportedIMessageTypes => _messageTypeDictionary.Keys.ToArray();

        public TypeAssociationProvider(IEnumerable<Type> supportedTypedMessageTypes)
        {
            supportedTypedMessageTypes.ThrowIfNull(nameof(supportedTypedMessageTypes));

            _messageTypeDictionary = new Dictionary<IMessageType, Type>();
            // Types are registered in input order; the first invalid type or conflict throws, and
            // construction fails.
            foreach (Type type in supportedTypedMessageTypes)
            {
                RegisterAssociations(type);
            }
        }

        public Type GetMessageType(IMessageType messageType)
        {
            if (TryGetMessageType(messageType, out Type typedMessageType))
            {
                return typedMessageType;
            }

            throw new KeyNotFoundException(FormattableString.Invariant($"Could not find an associated message for {messageType}."));
        }

        public bool TryGetMessageType(IMessageType messageType, out Type typedMessageType)
        {
            return _messageTypeDictionary.TryGetValue(messageType, out typedMessageType);
        }

        private void RegisterAssociations(Type typedMessageType)
        {
            // GetInterfaces includes inherited interfaces, so ITypedMessage may come from a base
            // type.
            if (!typedMessageType.GetInterfaces().Contains(typeof(ITypedMessage)))
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"{typedMessageType} does not implement {nameof(ITypedMessage)}"));
            }

            IMessageType[] messageTypes = GetMessageTypesForTypedMessageType(typedMessageType);
            foreach (IMessageType messageType in messageTypes)
            {
                // Each message type maps to one type only; a second registration for the same key
                // throws instead of overwriting.
                if (_messageTypeDictionary.ContainsKey(messageType))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Unable to register {typedMessageType} with {messageType} as it is already registered with {_messageTypeDictionary[messageType]}"));
                }
                
                _messageTypeDictionary.Add(messageType, typedMessageType);
            }
        }

        private static IMessageType[] GetMessageTypesForTypedMessageType(Type typedMessageType)
        {
            // Only attributes declared on the type itself are read, which matches Inherited =
            // false on the attribute.
            SupportsMessageTypeAttribute[] messageTypeAttributes = typedMessageType.GetCustomAttributes<SupportsMessageTypeAttribute>(false).ToArray();

            // A type with no attribute could never be looked up, so it is rejected.
            if (messageTypeAttributes == null || messageTypeAttributes.Length == 0)
            {
                throw new ArgumentException(FormattableString.Invariant($"The {typedMessageType} type requires at least one {nameof(SupportsMessageTypeAttribute)} to be supported."), nameof(typedMessageType));
            }
            
            return messageTypeAttributes.Select(attribute => attribute.MessageType).ToArray();
        }
    }
}
