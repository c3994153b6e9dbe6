/*
 * Exposes the command class byte that a request is sent under.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    public interface IHasCommandClass
    {
        CommandClassId CommandClass { get; }
    }
}
