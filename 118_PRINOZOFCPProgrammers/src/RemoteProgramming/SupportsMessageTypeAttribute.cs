/*
 * Abstract attribute that tags a message class or struct with a MessageType built from its three
 * parts. Several may be applied to one type, and derived types do not inherit them.
 */
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public abstract class SupportsMessageTypeAttribute : Attribute
    {
        public readonly MessageType MessageType;

        public SupportsMessageTypeAttribute(ParentType parentType, MessageSide side, string childType)
        {
            MessageType = new MessageType(parentType, side, childType);
        }
    }
}
