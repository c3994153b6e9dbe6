/*
 * Declares a command that takes a spec bitstream of raw bytes and returns the reply bytes as an
 * array, either awaited directly or wrapped by CreateCommand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiGetParametersV1Command : IIsSupportedCommand
    {
        Task<byte[]> GetParametersAsync(
            IReadOnlyList<byte> specBitstream);
        IPiccoloCommand<byte[]> CreateCommand(
            IReadOnlyList<byte> specBitstream);
    }
}
