/*
 * ReadDfuPackageAsync returns a task of the base response for an offset and length, while
 * CreateCommand returns an IPiccoloCommand built from the same two arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1Command : IIsSupportedCommand
    {
        Task<IAfsReadDfuPackageV1BaseResponse> ReadDfuPackageAsync(uint offset, uint length);
        IPiccoloCommand<IAfsReadDfuPackageV1BaseResponse> CreateCommand(uint offset, uint length);
    }
}
