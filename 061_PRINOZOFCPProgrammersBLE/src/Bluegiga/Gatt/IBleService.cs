/*
 * Read-only view of a discovered service: its characteristics keyed by UUID and whether
 * characteristic discovery has finished.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    public interface IBleService : IBleAttribute, IHasUuid, IHasEndHandle
    {
        IReadOnlyDictionary<Uuid, IBleCharacteristic> Characteristics { get; }
        bool AllCharacteristicsDiscovered { get; }
    }
}
