/*
 * A Bluetooth LE device link that combines GATT access, data exchange and signal strength with
 * sync and async connect and disconnect, plus events for both.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBleDeviceConnection : IBluetoothGattAccess, IDeviceConnection, IDeviceExchangeConnection, IHasSignalStrength
{
    void Connect();

    Task ConnectAsync();

    void Disconnect();

    Task DisconnectAsync();

    event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

    event EventHandler Connected;
}
