/*
 * An internal LPI request that sends a spec bitstream and gets back the compressed parameters as a
 * byte array.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalLpiGetCompressedParametersV1Command : IIsSupportedCommand
    {
        Task<byte[]> GetCompressedParametersAsync(IReadOnlyList<byte> specBitstream);

        IPiccoloCommand<byte[]> CreateCommand(IReadOnlyList<byte> specBitstream);
    }
}
