/*
 * Declares writing a uint cookie, either awaited directly or built as a null-response command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiSetCookieV1Command : IIsSupportedCommand
    {
        Task SetCookieAsync(uint cookie);

        IPiccoloCommand<INullResponse> CreateCommand(uint cookie);
    }
}
