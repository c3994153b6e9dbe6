/*
 * Exposes the cookie-setting command through two calls. CreateCommand range-checks the cookie and
 * asks the internal command for the wire command. SetCookieAsync builds that command and hands it
 * to the shared command processor with CancellationToken.None, so the call cannot be cancelled.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiSetCookieV1Command : ILpiSetCookieV1Command
    {
        private readonly IInternalLpiSetCookieV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public LpiSetCookieV1Command(IInternalLpiSetCookieV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        public bool IsSupported => _internalCommand.IsSupported;

        public Task SetCookieAsync(UInt32 cookie)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateCommand(cookie), System.Threading.CancellationToken.None);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(UInt32 cookie)
        {
            // The allowed range runs from 0x00000001 up to UInt32's maximum, so zero is the only
            // value this check excludes.
            cookie.ThrowIfOutOfBounds(nameof(cookie), 0x00000001, 0xffffffff);
            return _internalCommand.CreateCommand(cookie);
        }
    }
}
