/*
 * Wraps an internal command for clearing the BLE fault log. Support checks are forwarded to that
 * internal command. ClearBleFaultLogAsync builds the command through CreateCommand and hands it to
 * the shared command processor, and its task carries no response data.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Threading.Tasks;
    using Commands;

    internal class AfsClearBleFaultLogV1Command : IAfsClearBleFaultLogV1Command, IIsSupportedCommand
    {
        private readonly IInternalAfsClearBleFaultLogV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// AfsSubService supplies both arguments: its InternalClearBleFaultLogV1 object and its own
        /// command processor.
        /// </summary>
        public AfsClearBleFaultLogV1Command(IInternalAfsClearBleFaultLogV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        /// <inheritdoc />
        public bool IsSupported => _internalCommand.IsSupported;

        /// <inheritdoc />
        public Task ClearBleFaultLogAsync() => _commandProcessor.ExecuteCommandAsync(CreateCommand());

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand() => _internalCommand.CreateCommand(0);
    }
}
