/*
 * Immutable value for one received BLE advertisement: sender address, signal strength, AD
 * structures grouped by type, and scannable/connectable flags.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    public readonly record struct BleAdvertisement(in BleDeviceAddress BleDeviceAddress, int ReceivedSignalStrengthIndicator, IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> AdvertisementData, bool Scannable, bool Connectable);
}
