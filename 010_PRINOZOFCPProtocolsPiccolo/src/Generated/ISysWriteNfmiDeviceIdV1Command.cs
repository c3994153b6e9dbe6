/*
 * Declares an NFMI device id write that takes an unsigned 32-bit value. The call gives no result,
 * and the built command is typed with INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteNfmiDeviceIdV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteNfmiDeviceIdAsync(
            uint deviceId);

        IPiccoloCommand<INullResponse> CreateCommand(
            uint deviceId);
    }
}
