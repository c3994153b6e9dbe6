/*
 * Declares a command that stores a parameter bitstream and returns no data, and UpdateParameters
 * takes the same single argument.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptStoreParametersV1Command
    {
        System.Threading.Tasks.Task StoreParametersAsync(
            IReadOnlyList<byte> paramBitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> paramBitstream);
    }
}
