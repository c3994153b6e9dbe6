/*
 * Unlike the other read commands here, this one takes a signed short index and a ushort numRecords
 * instead of an offset and length; ReadExceptionLogAsync returns a task of the response, and
 * CreateCommand returns an IPiccoloCommand built from the same two arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1Command : IIsSupportedCommand
    {
        Task<IAfsReadExceptionLogV1BaseResponse> ReadExceptionLogAsync(short index, ushort numRecords);
        IPiccoloCommand<IAfsReadExceptionLogV1BaseResponse> CreateCommand(short index, ushort numRecords);
    }
}
