/*
 * Declares the V1b test mode command with two forms: an awaitable call that gives no result, and a
 * factory taking the same flags and payload length byte that builds a command typed with
 * INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysSetTestModeV1bCommand : IIsSupportedCommand
    {
        System.Threading.Tasks.Task SetTestModeAsync(
            SysSetTestModeV1bFlags flags,
            byte payloadLength);

        IPiccoloCommand<INullResponse> CreateCommand(
            SysSetTestModeV1bFlags flags,
            byte payloadLength);
    }
}
