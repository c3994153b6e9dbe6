/*
 * Reads the emergency management status flags. A parameterless command from the factory is run by
 * the processor, and its EmergencyManagementStatusFlags result is returned unchanged. Any
 * interpretation of the device reply happens in the command or the processor, not in this class.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetStatusV1 instead.")]
    public class EmergencyManagementReadStatusCommand : IEmergencyManagementReadStatusCommand
    {

        /// <summary>
        /// Never assigned in this class, so it must be supplied from outside before
        /// ReadEmStatusAsync runs.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEmergencyManagementReadStatusCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<EmergencyManagementStatusFlags> ReadEmStatusAsync()
        {
            IPiccoloCommand<EmergencyManagementStatusFlags> command = _commandFactory.CreateCommand();
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
            EmergencyManagementStatusFlags statusFlags = await _commandProcessor.ExecuteCommandAsync<EmergencyManagementStatusFlags>
                                                                 (command).ConfigureAwait(false);
            return statusFlags;
        }
    }
}
