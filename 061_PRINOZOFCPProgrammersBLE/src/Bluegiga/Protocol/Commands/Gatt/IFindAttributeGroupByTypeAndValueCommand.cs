using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Finds the attribute groups (services) of one type and value, one group-found event each.
    /// </summary>
    public interface IFindAttributeGroupByTypeAndValueCommand : IAsynchronousGattProcedureCommand<AttClientGroupFoundEvent>
    {
    }
}
