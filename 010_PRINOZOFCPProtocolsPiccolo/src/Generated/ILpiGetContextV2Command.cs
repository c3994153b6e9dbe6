/*
 * Declares a context read keyed by a ushort index rather than V1's byte index, returning raw
 * bytes.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetContextV2Command : IIsSupportedCommand
    {
        Task<byte[]> GetContextAsync(ushort contextIndex);

        IPiccoloCommand<byte[]> CreateCommand(ushort contextIndex);
    }
}
