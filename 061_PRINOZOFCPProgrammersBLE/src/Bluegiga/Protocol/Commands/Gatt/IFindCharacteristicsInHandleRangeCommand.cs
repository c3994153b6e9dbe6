using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Finds the attributes in a handle range, one find-information event each.
    /// </summary>
    public interface IFindCharacteristicsInHandleRangeCommand : IAsynchronousGattProcedureCommand<AttClientFindInformationFoundEvent>
    {
    }
}
