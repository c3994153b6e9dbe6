/*
 * Sends a no-operation command to the event notification service. The factory supplies a
 * parameterless command with an INullResponse result, and the processor executes it. The method
 * completes when that task completes and rethrows any fault from it.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{

    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.NoOpV1 instead.")]
    public class EventNotificationServiceNoOperationCommand : IEventNotificationServiceNoOperationCommand
    {

        /// <summary>
        /// Neither dependency is assigned within the class, so both must be supplied before any
        /// member is used.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEventNotificationServiceNoOperationCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task RunEventNotificationServiceNoOperationCommandAsync()
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand();
            await _commandProcessor.ExecuteCommandAsync<INullResponse>(command).ConfigureAwait(false);
        }
    }
    
}
