using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// Knows which message class each message kind is read into.
    /// </summary>
    public interface ITypeAssociationProvider
    {
        IEnumerable<Type> SupportedTypes { get; }

        IEnumerable<IMessageType> SupportedIMessageTypes { get; }

        Type GetMessageType(IMessageType messageType);

        bool TryGetMessageType(IMessageType messageType, out Type typedMessageType);
    }
}
