/*
 * Splits the GATT table into two sides. The public read side offers lookups by UUID or by handle,
 * and the internal write side is used while discovery fills and resets the table. The small
 * interfaces that follow let services and characteristics share the child map, completion flag,
 * end handle and UUID members.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    public interface IGattClientStore
    {
        bool TryGetService(Uuid serviceUuid, out IBleService service);
        bool TryGetCharacteristicOfService(Uuid serviceUuid, Uuid characteristicUuid, out IBleCharacteristic characteristic);
        bool TryGetCharacteristicByHandleValueRange(int handleValue, out IBleCharacteristic characteristic);
    }

    internal interface IGattClientStoreWriteAccess : IGattClientStore
    {
        void AddOrUpdateService(IUpdateableGattService service);
        void MarkServiceCharacteristicDiscoveryAsComplete(Uuid serviceUuid);
        void AddOrUpdateCharacteristic(IBleCharacteristic characteristic);
        void ClearGattClientStore();
        IReadOnlyList<(Uuid uuid, int handle, int? endHandle)> GetAllStoredServiceUuidsAndHandleRangeIfKnown();
    }

    /// <summary>
    /// A parent collects its children through this interface; completion can come either from a
    /// final child or from an explicit mark.
    /// </summary>
    internal interface IHasBleAttributeDescendants<TAttr> where TAttr : IBleAttribute, IHasEndHandle
    {
        void AddOrUpdateDescendant(TAttr descendant);
        void MarkAttributeDescendentDiscoveryAsComplete();
        bool GetIsAttributeDescendentDiscoveryComplete();
    }

    public interface IHasEndHandle
    {
        int EndHandle { get; }
    }

    public interface IHasUuid
    {
        Uuid Uuid { get; }
    }
}
