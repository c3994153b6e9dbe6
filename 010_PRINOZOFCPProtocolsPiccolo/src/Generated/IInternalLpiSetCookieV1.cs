/*
 * Declares a command carrying a single 32-bit cookie value, and it returns no data, so
 * CreateCommand is typed to INullResponse.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiSetCookieV1Command : IIsSupportedCommand
    {
        Task SetCookieAsync(
            UInt32 cookie);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt32 cookie);
    }
}
