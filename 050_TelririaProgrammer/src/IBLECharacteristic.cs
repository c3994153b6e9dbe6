/*
 * One characteristic of an IBLEService, with its last value and notification state. Async methods
 * write, read, switch notification and discover descriptors, and events report value,
 * notification-state and descriptor updates.
 */
using System;
using System.Threading.Tasks;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Events;

namespace Telriria.Programmer
{
    public interface IBLECharacteristic
    {
        UUID ID { get; }
        IBLEService Service { get; }

        /// <summary>The last value read or notified.</summary>
        byte[] Value { get; }

        bool IsNotifying { get; }

        event EventHandler<BLECharacteristicValueChangedEventArgs> OnCharacteristicValueChangedEvent;
        event EventHandler<BLEPeripheralErrorEventArgs> OnCharacteristicNotificationStateChangedEvent;
        event EventHandler<BLEPeripheralErrorEventArgs> OnCharacteristicDescriptorUpdatedEvent;

        /// <summary>
        /// withResponse picks the BLE write that the peripheral acknowledges, rather than the write
        /// without response.
        /// </summary>
        Task WriteValue(byte[] data, bool withResponse, bool fast = false);
        Task ReadValue(bool fast = false);
        Task SetNotifyValue(bool enabled, bool fast = false);
        Task DiscoverDescriptors();
    }
}
