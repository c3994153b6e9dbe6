/*
 * ReadDirectoryAsync returns a task of the base response for an offset and length, while
 * CreateCommand returns an IPiccoloCommand built from the same two arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDirectoryV1 A&F applet.
    /// </summary>
    public interface IAfsReadDirectoryV1Command : IIsSupportedCommand
    {
        Task<IAfsReadDirectoryV1BaseResponse> ReadDirectoryAsync(uint offset, uint length);
        IPiccoloCommand<IAfsReadDirectoryV1BaseResponse> CreateCommand(uint offset, uint length);
    }
}
