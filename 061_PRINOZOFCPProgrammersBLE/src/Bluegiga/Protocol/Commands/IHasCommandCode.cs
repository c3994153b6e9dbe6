/*
 * Exposes the command code byte within the request's command class.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    public interface IHasCommandCode
    {
        byte CommandCode { get; }
    }
}
