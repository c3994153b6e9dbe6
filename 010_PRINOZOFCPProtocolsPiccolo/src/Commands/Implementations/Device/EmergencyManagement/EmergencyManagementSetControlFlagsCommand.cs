/*
 * Changes emergency management control flags on the device. The factory encodes the boolean and
 * the flag set into one command, which the processor executes. No response data comes back to the
 * caller.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.SetControlFlagsV1 instead.")]
    public class EmergencyManagementSetControlFlagsCommand : IEmergencyManagementSetControlFlagsCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEmergencyManagementSetControlFlagsCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Both arguments go to the factory unchanged and unchecked, so any validation of the flag
        /// combination lies with the factory or the device.
        /// </summary>
        public async Task SetEmControlFlagsAsync(bool setCommandFlagsToOne, EmergencyManagementControlFlags controlFlags)
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            await _commandProcessor.ExecuteCommandAsync<INullResponse>(command).ConfigureAwait(false);
        }
    }
}
