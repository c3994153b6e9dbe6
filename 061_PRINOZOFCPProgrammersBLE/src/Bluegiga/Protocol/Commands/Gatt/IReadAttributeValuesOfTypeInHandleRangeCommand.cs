using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Reads the values of the attributes of one type in a handle range, one attribute-value event each.
    /// </summary>
    public interface IReadAttributeValuesOfTypeInHandleRangeCommand : IAsynchronousGattProcedureCommand<AttClientAttributeValueEvent>
    {
    }
}
