/*
 * ReadBleBisRecordsAsync returns a task of the base response for an offset and length, while
 * CreateCommand returns an IPiccoloCommand built from the same two arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBisRecordsV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBisRecordsV1Command : IIsSupportedCommand
    {
        Task<IAfsReadBleBisRecordsV1BaseResponse> ReadBleBisRecordsAsync(uint offset, uint length);
        IPiccoloCommand<IAfsReadBleBisRecordsV1BaseResponse> CreateCommand(uint offset, uint length);
    }
}
