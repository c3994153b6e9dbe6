/*
 * Reads a range of the exception trace by offset and length, either awaited directly or built as a
 * command object.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadExceptionTraceV1Command : IIsSupportedCommand
    {
        Task<IAfsReadExceptionTraceV1BaseResponse> ReadExceptionTraceAsync(uint offset, uint length);
        IPiccoloCommand<IAfsReadExceptionTraceV1BaseResponse> CreateCommand(uint offset, uint length);
    }
}
