/*
 * Declares the recovery MAC address write, which has the same shape as the plain MAC address
 * write: a read-only byte list goes in, and nothing comes back from the call or the INullResponse
 * command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteBleRecoveryMacAddressV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteBleRecoveryMacAddressAsync(
            IReadOnlyList<byte> macAddress);

        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> macAddress);
    }
}
