/*
 * Tells whether a request waits for an immediate response message.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    public interface IHasExpectsResponse
    {
        bool ExpectsResponse { get; }
    }
}
