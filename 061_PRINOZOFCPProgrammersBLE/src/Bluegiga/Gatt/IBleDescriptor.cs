/*
 * Read-only view of a descriptor that also names its owning characteristic.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    public interface IBleDescriptor : IBleAttribute, IHasUuid, IHasEndHandle
    {
        IBleCharacteristic ContainingCharacteristic { get; }
    }
}
