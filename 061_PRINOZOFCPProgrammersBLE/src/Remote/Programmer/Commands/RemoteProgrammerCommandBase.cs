/*
 * Shared base for remote programmer commands: the constructor fixes one parent type and request
 * kind, then builds a message type for each supported programmer side and stores it by side.
 * Derived commands call GetMessageType for the caller's side, put the result into a message and
 * pass it to MessageHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using FC = System.FormattableString;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public abstract class RemoteProgrammerCommandBase : IRemoteProgrammerCommand
    {
        protected IRemoteProgrammerMessageHandler MessageHandler { get; }

        protected IBleMessageTypeFactory MessageTypeFactory { get; }

        protected IDictionary<MessageSide, IMessageType> MessageTypeDictionary { get; }

        /// <summary>
        /// Ten seconds, passed as the timeout by WriteToCharacteristicWithResponseCommand.
        /// </summary>
        public static TimeSpan DefaultTimeout { get; } = TimeSpan.FromSeconds(10);

        public RemoteProgrammerCommandBase(ParentType parentType, BleRequestOrResponse childType,
            IRemoteProgrammerMessageHandler messageHanlder, IBleMessageTypeFactory messageTypeFactory = null)
        {
            MessageHandler = messageHanlder.ThrowIfNull(nameof(messageHanlder));

            // Without an injected factory, the shared BleMessageTypeFactory.Common instance is
            // used.
            MessageTypeFactory = messageTypeFactory ?? BleMessageTypeFactory.Common;

            MessageTypeDictionary = new Dictionary<MessageSide, IMessageType>();

            // This virtual call runs during base construction, so an override executes before the
            // derived constructor body, for example before a derived _messageFactory field is set.
            InitializeSupportedSideDictionary(parentType, childType);
        }

        public IMessageType GetMessageType(MessageSide side)
        {
            if (MessageTypeDictionary.TryGetValue(side, out var value))
            {
                return value;
            }

            var supportedSides = MessageTypeDictionary.Keys.Select(s => s.ToString());

            var message = string.Join(",", supportedSides);

            // With the default two entries the message reads, for example, "Must be one of the
            // following values: ProgrammerFcp,ProgrammerTcp".
            throw new ArgumentOutOfRangeException(nameof(side), FC.Invariant($"Must be one of the following values: {message}"));
        }

        protected virtual void InitializeSupportedSideDictionary(ParentType parentType, BleRequestOrResponse childType)
        {
            MessageTypeDictionary.Add(MessageSide.ProgrammerFcp, MessageTypeFactory.GetMessageType(parentType, MessageSide.ProgrammerFcp, childType));
            MessageTypeDictionary.Add(MessageSide.ProgrammerTcp, MessageTypeFactory.GetMessageType(parentType, MessageSide.ProgrammerTcp, childType));
        }
    }
}
