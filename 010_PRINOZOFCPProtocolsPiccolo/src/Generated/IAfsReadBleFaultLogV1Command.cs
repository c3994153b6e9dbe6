/*
 * ReadBleFaultLogAsync returns a task of the base response for an offset and length, while
 * CreateCommand returns an IPiccoloCommand built from the same two arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleFaultLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleFaultLogV1Command : IIsSupportedCommand
    {
        Task<IAfsReadBleFaultLogV1BaseResponse> ReadBleFaultLogAsync(uint offset, uint length);
        IPiccoloCommand<IAfsReadBleFaultLogV1BaseResponse> CreateCommand(uint offset, uint length);
    }
}
