/*
 * An internal LPI check of a spec bitstream given as bytes; the answer is a single 16-bit value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalLpiCheckParametersV1Command : IIsSupportedCommand
    {
        Task<ushort> CheckParametersAsync(IReadOnlyList<byte> specBitstream);

        IPiccoloCommand<ushort> CreateCommand(IReadOnlyList<byte> specBitstream);
    }
}
