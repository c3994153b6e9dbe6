/*
 * Reads which event subscriptions are active for one event group. The group id goes into the
 * factory's command, and the processor executes it. The resulting integer set is returned exactly
 * as the processor produced it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetSubscriptionsV1 instead.")]
    public class EventNotificationServiceReadSubscriptionsCommand : IEventNotificationServiceReadSubscriptionsCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEventNotificationServiceReadSubscriptionsCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// This method is asynchronous even though it lacks the Async suffix its neighbours use.
        /// eventGroupId is passed on without validation, so an unsupported group is caught, if at
        /// all, only by the factory or the device.
        /// </summary>
        public async Task<ISet<int>> ReadActiveEventSubscriptions(PiccoloEventGroupId eventGroupId)
        {
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand(eventGroupId);
            return await _commandProcessor.ExecuteCommandAsync<ISet<int>>(command).ConfigureAwait(false);
        }
    }
}
