/*
 * Event data for a Bluetooth disconnection. It carries the reason code and, worked out from it
 * once at construction, whether the local host ended the connection.
 */
using System;

namespace PRINOZO.FCP.Programmers.Connection
{

	public class BluetoothDeviceDisconnectedEventArgs : EventArgs
    {
        
		public BluetoothErrorCode DisconnectReason { get; }
        public bool DisconnectRequestedByLocalHost { get; }

		public BluetoothDeviceDisconnectedEventArgs(BluetoothErrorCode disconnectReason)
		{
            DisconnectReason = disconnectReason;
            DisconnectRequestedByLocalHost =
                DisconnectReason == BluetoothErrorCode.ConnectionTerminatedByLocalHost;
        }
    }
}
