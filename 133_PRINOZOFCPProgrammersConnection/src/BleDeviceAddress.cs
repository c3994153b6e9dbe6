/*
 * Pairs a device address with its BLE address type as an immutable value that has value equality.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection
{
    public readonly record struct BleDeviceAddress(
        PRINOZO.Common.ComponentFramework.Data.DeviceAddress Address,
        BleDeviceAddressType Type);
}
