/*
 * Reads the event notification service's status flags. The factory creates the command, and the
 * processor executes it and produces an EventNotificationServiceStatusFlags value. That value is
 * returned unchanged to the caller.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{

    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetStatusV1 instead.")]
    public class EventNotificationServiceReadStatusCommand : IEventNotificationServiceReadStatusCommand
    {

        /// <summary>
        /// Never assigned inside this class, so it must be provided from outside before
        /// ReadEventNotificationServiceStatusAsync is called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEventNotificationServiceReadStatusCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<EventNotificationServiceStatusFlags> ReadEventNotificationServiceStatusAsync()
        {
            IPiccoloCommand<EventNotificationServiceStatusFlags> command = _commandFactory.CreateCommand();
            // With ConfigureAwait(false), the return after this await may run on a thread-pool
            // thread rather than in the caller's context.
            EventNotificationServiceStatusFlags serviceStatus = await _commandProcessor
                                                                        .ExecuteCommandAsync<EventNotificationServiceStatusFlags>(command)
                                                                        .ConfigureAwait(false);
            return serviceStatus;
        }
    }
    
}
