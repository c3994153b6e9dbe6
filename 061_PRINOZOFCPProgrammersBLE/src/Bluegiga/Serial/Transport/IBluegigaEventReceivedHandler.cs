using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
	/// <summary>
	/// Interface for message consumption via event.
	/// </summary>
	public interface IBluegigaEventReceivedHandler
	{
		/// <summary>
		/// Raised for every event message received from the dongle. Handlers run on the thread that
		/// receives the message.
		/// </summary>
		public event EventHandler<BluegigaMessage>? EventReceived;
	}
}
