/*
 * Sets the event notification service's wakeup period in minutes. The factory builds the command
 * from that period, and the processor's task is returned directly rather than awaited.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SetWakeupPeriodV1 instead.")]
    public class EventNotificationServiceSetWakeupPeriodCommand : IEventNotificationServiceSetWakeupPeriodCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEventNotificationServiceSetWakeupPeriodCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// The method is not async, so an exception from CreateCommand reaches the caller
        /// immediately instead of inside the returned task. No range check happens here, so zero or
        /// negative periods go straight to the factory.
        /// </summary>
        public Task SetWakeupPeriodAsync(int wakeupPeriodInMinutes)
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(wakeupPeriodInMinutes);
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

    }
}
