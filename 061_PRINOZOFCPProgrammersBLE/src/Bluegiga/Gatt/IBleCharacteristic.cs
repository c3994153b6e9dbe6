/*
 * Read-only view of a discovered characteristic: its parent service, property flags, value
 * attribute, descriptors keyed by UUID, and whether descriptor discovery has finished.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    public interface IBleCharacteristic : IBleAttribute, IHasUuid, IHasEndHandle
    {
        IBleService ContainingService { get; }
        CharacteristicProperties Properties { get; }
        IBleAttribute ValueHandle { get; }
        IReadOnlyDictionary<Uuid, IBleDescriptor> Descriptors { get; }
        bool AllDescriptorsDiscovered { get; }
    }
}
