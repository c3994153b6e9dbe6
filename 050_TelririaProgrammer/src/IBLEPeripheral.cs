using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Events;

namespace Telriria.Programmer
{
    /// <summary>
    /// A Bluetooth LE peripheral seen by the remote programmer. Calls return once the peer took
    /// them; their outcome arrives through the events.
    /// </summary>
    public interface IBLEPeripheral
    {
        UUID UUID { get; }
        string Name { get; }
        int RSSI { get; }
        BLEPeripheralState State { get; }
        bool IsConnected { get; }
        IEnumerable<IBLEService> Services { get; }

        event EventHandler<BLEPeripheralErrorEventArgs> OnPeripheralStateChangedEvent;
        event EventHandler<BLEPeripheralErrorEventArgs> OnPeripheralServicesUpdatedEvent;

        Task Connect(CancellationToken cancellationToken = default);
        Task Disconnect();
        Task CancelConnection();
        Task DiscoverServices(params UUID[] serviceUUIDs);
        Task<int> ReadMTU(bool withResponse);
    }
}
