using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    /// <summary>
    /// An event the dongle sends, parsed: its command class and the event code within that class
    /// tell which event it is.
    /// </summary>
    public interface IBluegigaEventResponse : IHasCommandClass, IHasEventCommandCode
    {
    }
}
