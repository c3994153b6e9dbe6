/*
 * A client-side handle for one characteristic of a Bluetooth LE service. Its operations only
 * forward the ID to the owning service, so Service must be set before they are called. Results
 * come back later through the internal Fire methods, which raise the matching public events, and
 * MergeWithCharateristic takes in the state reported with them. Identity rests on ID alone, so two
 * objects for the same characteristic compare equal and hash alike.
 */
using System;
using System.Threading.Tasks;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Events;

namespace Telriria.Programmer
{
    /// <summary>
    /// A characteristic of a service; its calls go to the peer through its service and peripheral.
    /// Two characteristics are equal when their IDs are.
    /// </summary>
    public sealed class BLECharacteristic : IBLECharacteristic
    {
        internal BLECharacteristic(UUID id)
        {
            ID = id;
        }

        /// <summary>
        /// The ID is also the equality and hash key; changing it while the object sits in a hash
        /// set or dictionary would lose it there.
        /// </summary>
        public UUID ID { get; internal set; }

        public BLEService Service { get; internal set; }

        IBLEService IBLECharacteristic.Service => Service;

        public byte[] Value { get; internal set; }

        public bool IsNotifying { get; internal set; }

        public event EventHandler<BLECharacteristicValueChangedEventArgs> OnCharacteristicValueChangedEvent;
        public event EventHandler<BLEPeripheralErrorEventArgs> OnCharacteristicNotificationStateChangedEvent;
        public event EventHandler<BLEPeripheralErrorEventArgs> OnCharacteristicDescriptorUpdatedEvent;

        public Task WriteValue(byte[] data, bool withResponse, bool fast = false)
            => Service.WriteCharacteristicValue(ID, data, withResponse, fast);

        public Task ReadValue(bool fast = false) => Service.ReadCharacteristicValue(ID, fast);

        public Task SetNotifyValue(bool enabled, bool fast = false) => Service.SetNotifyValueEnabled(ID, enabled, fast);

        public Task DiscoverDescriptors() => Service.DiscoverDescriptors(ID);

        /// <summary>Takes the state the peer reported for the same characteristic.</summary>
        internal void MergeWithCharateristic(BLECharacteristic source)
        {
            // A report without a value keeps the last known one, while the notify flag is always
            // taken as reported.
            Value = source.Value ?? Value;
            IsNotifying = source.IsNotifying;
        }

        /// <summary>
        /// IsWriteResponse tells handlers whether the change arrived as the answer to a write.
        /// </summary>
        internal void FireOnValueChanged(ErrorMessage error, bool isWriteResponse)
            => OnCharacteristicValueChangedEvent?.Invoke(this, new BLECharacteristicValueChangedEventArgs(error) { IsWriteResponse = isWriteResponse });

        internal void FireOnNotificationStateChanged(ErrorMessage error)
            => OnCharacteristicNotificationStateChangedEvent?.Invoke(this, new BLEPeripheralErrorEventArgs(error));

        internal void FireOnDescriptorUpdated(ErrorMessage error)
            => OnCharacteristicDescriptorUpdatedEvent?.Invoke(this, new BLEPeripheralErrorEventArgs(error));

        public override string ToString() => $"[Characteristic ID: {ID}]";

        /// <summary>
        /// Only the ID counts; Service, Value and the notify state are ignored.
        /// </summary>
        public override bool Equals(object obj) => obj is BLECharacteristic other && other.ID == ID;

        public override int GetHashCode() => ID.GetHashCode();

        /// <summary>
        /// Two nulls are equal and a null never equals an object; otherwise the comparison defers
        /// to Equals.
        /// </summary>
        public static bool operator ==(BLECharacteristic lhs, BLECharacteristic rhs) => lhs is null ? rhs is null : lhs.Equals(rhs);

        public static bool operator !=(BLECharacteristic lhs, BLECharacteristic rhs) => !(lhs == rhs);
    }
}
