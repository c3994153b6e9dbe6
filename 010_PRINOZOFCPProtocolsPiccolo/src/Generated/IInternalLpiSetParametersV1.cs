/*
 * Declares a command that takes a parameter bitstream and returns no data, and CreateCommand
 * builds the same request typed to INullResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiSetParametersV1Command : IIsSupportedCommand
    {
        Task SetParametersAsync(
            IReadOnlyList<byte> paramBitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> paramBitstream);
    }
}
