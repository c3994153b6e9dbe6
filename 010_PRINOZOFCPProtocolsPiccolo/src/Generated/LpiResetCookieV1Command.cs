/*
 * Resets the cookie by reusing the internal set-cookie command with 0 as its argument, either
 * running it through the command processor or returning it for the caller to run.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;

    internal class LpiResetCookieV1Command : ILpiResetCookieV1Command
    {
        private readonly IInternalLpiSetCookieV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public LpiResetCookieV1Command(IInternalLpiSetCookieV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        /// <summary>
        /// Supported exactly when the internal set-cookie command is.
        /// </summary>
        public bool IsSupported => _internalCommand.IsSupported;

        public Task ResetCookieAsync()
        {
            return _commandProcessor.ExecuteCommandAsync(CreateCommand());
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // ResetCookieAsync and direct callers of this method get the same command, built with
            // 0.
            return _internalCommand.CreateCommand(0);
        }
    }
}
