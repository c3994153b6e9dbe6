/*
 * Represents a primary service with a handle range, keyed by its service UUID rather than by its
 * declaration type. Its characteristic map and discovery-complete flag come from the shared
 * descendant base.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    internal class BleService : BleAttributeWithDescendents<IBleCharacteristic>, IUpdateableGattService
    {
        public BleService(Uuid serviceUuid, int startHandle, int endHandle)
            : base(startHandle, endHandle, serviceUuid, ZenrovioBleUuids.PrimaryServiceDeclarationAttributeType)
        {
        }

        public IReadOnlyDictionary<Uuid, IBleCharacteristic> Characteristics => _descendents;

        public bool AllCharacteristicsDiscovered => GetIsAttributeDescendentDiscoveryComplete();
    }
}
