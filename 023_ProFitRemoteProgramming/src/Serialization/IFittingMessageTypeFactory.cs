/*
 * Declares a contract that resolves an IMessageType from a parent type, a message side and a child
 * event kind, with one overload for each event enum.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace ProFit.RemoteProgramming.Serialization
{
    public interface IFittingMessageTypeFactory
    {
        IEnumerable<Type> SupportedMessageClassTypes { get; }
        IMessageType GetMessageType(ParentType parentType, MessageSide side, FittingEventType childType);
        /// <summary>
        /// PatientEventType has one member, so this overload only ever receives RequestEndFitting.
        /// </summary>
        IMessageType GetMessageType(ParentType parentType, MessageSide side, PatientEventType childType);
    }

    public enum PatientEventType
    {
        RequestEndFitting,
    }
}
