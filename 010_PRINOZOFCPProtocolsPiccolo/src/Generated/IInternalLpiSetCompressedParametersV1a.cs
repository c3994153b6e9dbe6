/*
 * Declares a command that accepts a compressed parameter bitstream and returns no data, so
 * CreateCommand is typed to INullResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiSetCompressedParametersV1aCommand : IIsSupportedCommand
    {
        Task SetCompressedParametersAsync(
            IReadOnlyList<byte> bitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> bitstream);
    }
}
