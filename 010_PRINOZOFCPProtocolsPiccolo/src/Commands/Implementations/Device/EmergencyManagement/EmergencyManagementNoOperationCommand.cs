/*
 * Sends an emergency management no-operation command. The factory creates it with no arguments,
 * the processor executes it, and the call completes once the processor's task does. A fault in
 * that task is rethrown by the await.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.NoOpV1 instead.")]
    public class EmergencyManagementNoOperationCommand : IEmergencyManagementNoOperationCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEmergencyManagementNoOperationCommandFactory _commandFactory;

        /// <summary>
        /// Read from the factory each time and never cached here, so a missing factory shows up on
        /// first access.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task RunEmNoOperationCommandAsync()
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand();
            await _commandProcessor.ExecuteCommandAsync<INullResponse>(command).ConfigureAwait(false);
        }
    }
}
