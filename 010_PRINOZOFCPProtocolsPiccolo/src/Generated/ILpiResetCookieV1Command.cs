/*
 * Declares a cookie reset with no arguments, either awaited directly or built as a null-response
 * command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiResetCookieV1Command : IIsSupportedCommand
    {
        Task ResetCookieAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
