/*
 * GATT operations on a connected device, each naming its service and characteristic by Uuid:
 * discover services, read, write, subscribe, and query characteristic properties. Value changes
 * arrive through the inherited CharacteristicChanged event.
 */
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBluetoothGattAccess : IGattCharacteristicChangedNotifier
{
    Task<bool> DiscoverServiceAsync(Uuid serviceUuid);

    Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false);

    int MaximumTransmissionUnit { get; }

    /// <summary>
    /// Takes the characteristic before the service, unlike read, write and subscribe; swapped Uuid
    /// arguments still compile.
    /// </summary>
    Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid);

    Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid);

    /// <summary>
    /// writeWithResponse defaults to false.
    /// </summary>
    Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false);

    Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid);

    Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid);

    /// <summary>
    /// Same characteristic-then-service order; the result is nullable.
    /// </summary>
    Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid);
}
