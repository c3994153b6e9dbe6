/*
 * Declares a cookie read returning a uint, either awaited directly or built as a command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetCookieV1Command : IIsSupportedCommand
    {
        Task<uint> GetCookieAsync();

        IPiccoloCommand<uint> CreateCommand();
    }
}
