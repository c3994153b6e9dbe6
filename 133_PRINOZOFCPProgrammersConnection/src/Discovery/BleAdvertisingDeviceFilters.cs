/*
 * Flags recording which address and identity resolving key checks an advertisement has already
 * had, plus a struct pairing them with a disqualified flag.
 */
using System;

namespace PRINOZO.FCP.Programmers.Connection.Discovery;

[Flags]
public enum BleAdvertisingDeviceFilters
{
    None = 0,
    CheckedIdentityAddressAgainstAddressFilters = 1,
    CheckedAdvertisingAddressAgainstAddressFilters = 2,
    CheckedIrkFilter = 4
}

internal readonly record struct DeviceAdvertisementFilterStatus(BleAdvertisingDeviceFilters FilterStatus, bool AlreadyDisqualified);
