/*
 * Declares a context read keyed by a byte index, returning raw bytes either awaited directly or
 * built as a command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetContextV1Command : IIsSupportedCommand
    {
        Task<byte[]> GetContextAsync(byte contextIndex);

        IPiccoloCommand<byte[]> CreateCommand(byte contextIndex);
    }
}
