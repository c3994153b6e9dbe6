/*
 * Disconnect command contract exposing a single awaitable call that performs the disconnect.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    internal interface IDisconnectCommand : IBluegigaRequestWithImmediateResponse
    {
        Task PerformDisconnectAsync();
    }
}
