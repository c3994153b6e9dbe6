/*
 * Declares a BLE MAC address write that takes the address as a read-only byte list. The signature
 * fixes no length, and neither form returns data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteBleMacAddressV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteBleMacAddressAsync(
            IReadOnlyList<byte> macAddress);

        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> macAddress);
    }
}
