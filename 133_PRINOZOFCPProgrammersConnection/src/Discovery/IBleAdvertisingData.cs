/*
 * Describes one advertising data section: its assigned type, its raw bytes and an optional
 * extended-or-legacy flag.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    public interface IBleAdvertisingData
    {
        AdvertisingDataType AdvertisingDataType { get; }

        IReadOnlyList<byte> AdvertisingData { get; }

        bool? WasExtendedAdvertisement { get; }
    }
}
