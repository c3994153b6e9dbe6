/*
 * Reads the set of event codes that the event notification service reports. A parameterless
 * command from the factory is executed by the processor. The resulting integer set is handed back
 * without copying or filtering.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{

    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetEventCapabilitiesV1 instead.")]
    public class EventNotificationServiceReadEventCapabilitiesCommand : IEventNotificationServiceReadEventCapabilitiesCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEventNotificationServiceReadEventCapabilitiesCommandFactory _commandFactory;

        /// <summary>
        /// Both identifier properties delegate to the factory on each read, which keeps them
        /// consistent with the command it creates.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ISet<int>> ReadEventCapabilitiesAsync()
        {
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand();
            return await _commandProcessor.ExecuteCommandAsync<ISet<int>>(command).ConfigureAwait(false);
        }
    }
    
}
