/*
 * Subscribes to or unsubscribes from events in one event group, and exposes the injected event
 * notifier alongside the command. The factory packs the subscribe flag, the group id and the uint
 * event codes into one command. The processor's task is returned directly.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
    public class SubscribeToEventNotificationsCommand : ISubscribeToEventNotificationsCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly ISubscribeToEventNotificationsCommandFactory _commandFactory;

        [NeedsDependency]
        private readonly IPiccoloEventNotificationServiceNotifier _piccoloEventNotifier;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Returns the injected notifier instance itself, not a copy or wrapper.
        /// </summary>
        public IPiccoloEventNotificationServiceNotifier PiccoloEventNotifier => _piccoloEventNotifier;

        /// <summary>
        /// Not async: an exception from CreateCommand is thrown straight to the caller instead of
        /// being stored in the returned task, unlike the awaiting commands in this namespace.
        /// </summary>
        public Task SubscribeToEventNotificationsAsync(
            bool subscribe,
            PiccoloEventGroupId eventGroupId,
            uint eventGroupEventCodes)
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(subscribe, eventGroupId, eventGroupEventCodes);
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }
    }
}
