/*
 * Enqueues one emergency management event on the device. The factory turns the event code and the
 * indicator flag into a command, and the command processor runs it. The await finishes only when
 * the processor's task does. Nothing is returned, because the response type is INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.PostEventV1 instead.")]
    public class EmergencyManagementEnqueueEventCommand : IEmergencyManagementEnqueueEventCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEmergencyManagementEnqueueEventCommandFactory _commandFactory;

        /// <summary>
        /// Both identifiers forward to the factory on every read, so they always match the command
        /// that CreateCommand produces.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task EnqueueEmergencyManagementEventAsync(EmergencyManagementEventCode eventCode, bool playIndicator)
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(eventCode, playIndicator);
            await _commandProcessor.ExecuteCommandAsync<INullResponse>(command).ConfigureAwait(false);
        }
    }
}
