/*
 * Asks the event notification service which command codes the device supports. The factory builds
 * a parameterless command that returns a set of integers, and the processor executes it. That set
 * is returned to the caller as produced.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetCapabilitiesV1 instead.")]
    public class ReadEventNotificationServiceCapabilitiesCommand : IReadEventNotificationServiceCapabilitiesCommand
    {

        /// <summary>
        /// Both dependencies stay unassigned within the class and must be supplied before use, or
        /// any member throws NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadEventNotificationServiceCapabilitiesCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand();
            return await _commandProcessor.ExecuteCommandAsync<ISet<int>>(command).ConfigureAwait(false);
        }
    }
    
}
