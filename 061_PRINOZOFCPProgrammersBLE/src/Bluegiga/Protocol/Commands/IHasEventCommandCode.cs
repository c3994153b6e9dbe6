/*
 * Exposes the command code byte that identifies an incoming event.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    public interface IHasEventCommandCode
    {
        byte EventCommandCode { get; }
    }
}
