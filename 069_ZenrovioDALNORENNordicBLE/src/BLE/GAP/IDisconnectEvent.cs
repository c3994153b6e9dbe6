#region Using Directives

using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
	/// <summary>Interface defining the value semantics for a single disconnect event.</summary>
	public interface IDisconnectEvent : IWireStructure
	{
		/// <summary>The BLE reason code for the disconnect event.</summary>
		Int32 Reason { get; }
		/// <summary>The last known/captured state of the real-time "connection descriptor" at the time of the disconnect event.</summary>
		IBLEGAPConnDesc Conn { get; }
		/// <summary>Boolean flag indicating if this disconnect was sent unexpectedly due to required state updates of the communications layers.</summary>
		Boolean CommLayersDownReport { get; }
	}
}
