/*
 * ReadBleBondKeysAsync returns a task of the base response for an offset and length, while
 * CreateCommand returns an IPiccoloCommand built from the same two arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBondKeysV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBondKeysV1Command : IIsSupportedCommand
    {
        Task<IAfsReadBleBondKeysV1BaseResponse> ReadBleBondKeysAsync(uint offset, uint length);
        IPiccoloCommand<IAfsReadBleBondKeysV1BaseResponse> CreateCommand(uint offset, uint length);
    }
}
