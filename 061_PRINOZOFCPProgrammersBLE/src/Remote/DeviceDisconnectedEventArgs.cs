/*
 * Event data for a device disconnection, pairing the message side with the Bluetooth error code
 * reported for it, both set once in the constructor.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public MessageSide Side { get; }
        public BluetoothErrorCode BluetoothErrorCode { get; }

        public DeviceDisconnectedEventArgs(MessageSide side, BluetoothErrorCode bluetoothErrorCode)
        {
            Side = side;
            BluetoothErrorCode = bluetoothErrorCode;
        }
    }
}
