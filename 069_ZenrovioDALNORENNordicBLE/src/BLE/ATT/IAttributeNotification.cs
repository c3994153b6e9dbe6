using System;
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.ATT
{
	/// <summary>Interface defining the "ble_gap_notify_rx_event" structure.</summary>
	public interface IAttributeNotification : IWireStructure
	{
		/// <summary>The attribute handle</summary>
		ushort AttrHandle { get; }
		/// <summary>The connection handle</summary>
		ushort ConnHandle { get; }
		/// <summary>If true, this event corresponds to an indication. Otherwise, this event corresponds to a notification.</summary>
		bool Indication { get; }
		/// <summary>The contents of the notification</summary>
		ReadOnlySpan<Byte> Payload { get; }
	}
}
