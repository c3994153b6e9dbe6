using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Collection of <see cref="IBluetoothGattAccess"/> helper & convenience methods.</summary>
    /// <remarks>
    /// Implemented as extensions to <see cref="IBluetoothGattAccess"/> to simplify implementing classes (they can
    /// just worry about meeting the contract for essentials, and these methods can then be used to "fill in the gaps"
    /// in very specific cases without forcing all implementers to meet a more restrictive contract (how to abstract
    /// Generic methods, in a sense).
    /// </remarks>
    public static class BluetoothGattAccessExtensions
    {
        /// <summary>The number of bytes at the beginning of a READ, WRITE, or NOTIFY opcode ATT payload that are not passed to GATT</summary>
        private const int AttProtocolReadWriteNotifyHeaderLength = 3;

        /// <summary>Creates a GATT characteristic of type <typeparamref name="T"/> on this GATT access.</summary>
        public static Task<T> GetGattCharacteristicAsync<T>(
            this IBluetoothGattAccess bluetoothGattAccess,
            IGattCharacteristicFactory characteristicFactoryOverride = null)
            where T : class, IGattCharacteristic
        {
            bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));

            characteristicFactoryOverride =
                characteristicFactoryOverride ?? GattCharacteristicFactory.Common;
            return characteristicFactoryOverride.CreateGattCharacteristicAsync<T>(bluetoothGattAccess);
        }

        /// <summary>
        /// Get the number of bytes that can be written and read back per transfer.
        /// </summary>
        public static int GetMaximumAttPayloadByteCount(this IBluetoothGattAccess bluetoothGattAccess)
        {
            // The ATT header takes three bytes of each packet; for example, an MTU of 23 leaves 20
            // payload bytes. An MTU under 3 gives a negative count.
            return bluetoothGattAccess.MaximumTransmissionUnit - AttProtocolReadWriteNotifyHeaderLength;
        }
    }
}
