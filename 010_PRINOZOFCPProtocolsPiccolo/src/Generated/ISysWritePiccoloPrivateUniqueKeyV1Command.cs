/*
 * Declares a key write that takes the key, named ppuk, as a read-only byte list. The signature
 * fixes no length, and neither form returns data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWritePiccoloPrivateUniqueKeyV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WritePiccoloPrivateUniqueKeyAsync(
            IReadOnlyList<byte> ppuk);

        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> ppuk);
    }
}
