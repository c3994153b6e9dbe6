/*
 * Builds GATT characteristic wrappers on request by matching the requested interface type against
 * a fixed table and constructing the matching concrete class around the given
 * IBluetoothGattAccess. Before returning, the factory asks the connection whether that
 * characteristic exists on its service, and it returns null when it does not. The Scatternet
 * Enabled characteristic is the exception: it is created through its own async factory method and
 * returned without that availability check. A shared instance is exposed through Common.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Provides a way to retrieve an object instance of any commonly used <see cref="IGattCharacteristic"/> implementation.
    /// </summary>
    public class GattCharacteristicFactory : IGattCharacteristicFactory
    {
        /// <summary>
        /// Backing field that Common passes by reference to ThreadSafe.LazyInit.
        /// </summary>
        private static GattCharacteristicFactory? _common;

        /// <summary>
        /// An instance that can be shared and used anywhere without creating more.
        /// <remarks>Alternatively, create a single instance and pass it around - otherwise you are creating one instance for no reason.</remarks>
        /// </summary>
        public static IGattCharacteristicFactory Common => ThreadSafe.LazyInit(ref _common)!;

        /// <inheritdoc />
        public async Task<T?> CreateGattCharacteristicAsync<T>(IBluetoothGattAccess bluetoothGattAccess)
            where T : class, IGattCharacteristic
        {
            // This branch returns straight away, so the availability check further down never runs
            // for this type.
            if (typeof(T) == typeof(IScatternetEnabledGattCharacteristic))
            {
                return (await ScatternetEnabledGattCharacteristic.CreateAsync(bluetoothGattAccess).ConfigureAwait(false)) as T;
            }

            // Matching uses exact type equality, so asking for a base interface or a concrete
            // class falls through to the NotSupportedException arm.
            // IHearingAidIdGattCharacteristic is served by SerialNumberGattCharacteristic.
            var returnValue = typeof(T) switch
            {
                Type t when t == typeof(ISideGattCharacteristic) => new SideGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IVersionsGattCharacteristic) => new VersionsGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IHearingAidIdGattCharacteristic) => new SerialNumberGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IOtherHearingAidIdGattCharacteristic) => new OtherHearingAidIdGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IHearingAidInfoGattCharacteristic) => new HearingAidInfoGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IDeviceNameGattCharacteristic) => new DeviceNameGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(ILegacyBatteryLevelGattCharacteristic) => new LegacyBatteryLevelGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IBatteryStatusGattCharacteristic) => new BatteryStatusGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(INfmiDeviceIdGattCharacteristic) => new NfmiDeviceIdGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IOppositeSideNfmiDeviceIdGattCharacteristic) => new OppositeSideNfmiDeviceIdGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IWiCrosDeviceTypeGattCharacteristic) => new WiCrosDeviceTypeGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IDeviceConfigurationGattCharacteristic) => new DeviceConfigurationGattCharacteristic(bluetoothGattAccess) as T,
                Type t when t == typeof(IHardwareRevisionGattCharacteristic) => new HardwareRevisionGattCharacteristic(bluetoothGattAccess) as T,
                _ => throw new NotSupportedException(FormattableString.Invariant($"CreateGattCharacteristic does not support the type {typeof(T)}")),
            };

            // The availability query takes the characteristic UUID first and the service UUID
            // second, which is the reverse of the order ReadFromCharacteristicAsync uses.
            var canBeRetrieved = await bluetoothGattAccess.IsCharacteristicAvailableOnServiceAsync(returnValue!.CharacteristicUuid, returnValue.ServiceUuid).ConfigureAwait(false);

            if (canBeRetrieved == false)
            {
                // Because T is constrained to a class, default is null here, so callers must treat
                // a null result as the characteristic being absent from the device.
                return default;
            }

            return returnValue;
        }
    }
}
