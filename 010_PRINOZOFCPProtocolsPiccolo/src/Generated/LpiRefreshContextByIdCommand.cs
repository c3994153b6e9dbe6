/*
 * Offers throwing and non-throwing refreshes of one context or of all contexts, each by running a
 * command built by the internal refresh command through the command processor and inspecting the
 * reply's Error flag and ErrorCode.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;

    internal class LpiRefreshContextByIdCommand : ILpiRefreshContextByIdCommand
    {
        private readonly IInternalLpiRefreshContextByIdV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public LpiRefreshContextByIdCommand(IInternalLpiRefreshContextByIdV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        /// <summary>
        /// Reports the internal command's support flag unchanged.
        /// </summary>
        public bool IsSupported => _internalCommand.IsSupported;

        public async Task RefreshContextByIdAsync(ushort contextId)
        {
            // A single-context refresh passes all: false together with the given id.
            var response = await _commandProcessor.ExecuteCommandAsync(_internalCommand.CreateCommand(contextId: contextId, all: false)).ConfigureAwait(false);
            // The throwing forms treat either a set Error flag or any code other than Success as
            // failure.
            if (response.Error || response.ErrorCode != LpiErrorCodes.Success)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The command resulted in an error: {response.ErrorCode}"));
            }
        }

        public async Task RefreshAllContextsAsync()
        {
            // Refreshing all contexts passes all: true, with the context id given as 0.
            var response = await _commandProcessor.ExecuteCommandAsync(_internalCommand.CreateCommand(contextId: 0, all: true)).ConfigureAwait(false);
            if (response.Error || response.ErrorCode != LpiErrorCodes.Success)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The command resulted in an error: {response.ErrorCode}"));
            }
        }

        public async Task<(bool Success, LpiErrorCodes ErrorCode)> TryRefreshContextByIdAsync(ushort contextId)
        {
            var response = await _commandProcessor.ExecuteCommandAsync(_internalCommand.CreateCommand(contextId: contextId, all: false)).ConfigureAwait(false);
            // The Try forms do not throw for an error reply themselves: Success is the inverse of
            // the Error flag and the code is passed back as received.
            return (!response.Error, response.ErrorCode);
        }

        public async Task<(bool Success, LpiErrorCodes ErrorCode)> TryRefreshAllContextsByIdAsync()
        {
            var response = await _commandProcessor.ExecuteCommandAsync(_internalCommand.CreateCommand(contextId: 0, all: true)).ConfigureAwait(false);
            return (!response.Error, response.ErrorCode);
        }
    }
}
