/*
 * A status query that yields a bool, either awaited directly or built as an IPiccoloCommand.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsGetStatusV1Command : IIsSupportedCommand
    {
        Task<bool> GetStatusAsync();

        IPiccoloCommand<bool> CreateCommand();
    }
}
