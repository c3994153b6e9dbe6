/*
 * One service of an IBLEPeripheral, listing its characteristics and included services. It has
 * methods to discover each list, optionally limited to given UUIDs, and events raised when either
 * list is updated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Events;

namespace Telriria.Programmer
{
    public interface IBLEService
    {
        UUID ID { get; }
        bool IsPrimary { get; }
        IBLEPeripheral Peripheral { get; }
        IEnumerable<IBLECharacteristic> Characteristics { get; }
        IEnumerable<IBLEService> IncludedServices { get; }

        event EventHandler<BLEPeripheralErrorEventArgs> OnServiceIncludedServicesUpdatedEvent;
        event EventHandler<BLEPeripheralErrorEventArgs> OnServiceCharacteristicsUpdatedEvent;

        Task DiscoverCharacteristics(params UUID[] uuids);
        Task DiscoverIncludedServices(params UUID[] serviceUUIDs);
    }
}
