using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
	/// <summary>
	/// Factory allows you to get the message type for any of the members of
	/// <see cref="BleRequestOrResponse"/> or <see cref="BleEvent"/> without
	/// any ambiguity.
	/// </summary>
	public interface IBleMessageTypeFactory
	{
		/// <summary>
		/// Concrete message classes that can be created.
		/// </summary>
		IEnumerable<Type> SupportedMessageClassTypes { get; }

		/// <summary>
		/// A child type together with its parent and side identifies exactly one message type.
		/// </summary>
		IMessageType GetMessageType(ParentType parentType, MessageSide side, BleEvent childType);
		/// <summary>
		/// Same lookup for request and response members.
		/// </summary>
		IMessageType GetMessageType(ParentType parentType, MessageSide side, BleRequestOrResponse childType);
	}
}
