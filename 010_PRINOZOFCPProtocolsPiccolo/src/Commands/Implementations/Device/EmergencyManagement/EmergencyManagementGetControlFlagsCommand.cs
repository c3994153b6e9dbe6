/*
 * Reads the emergency management control flags from the device. The factory builds a command typed
 * to return EmergencyManagementControlFlags, and the command processor executes it. The flags it
 * yields are passed straight back to the caller with no further checks here.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetControlFlagsV1 instead.")]
    public class EmergencyManagementGetControlFlagsCommand : IEmergencyManagementGetControlFlagsCommand
    {

        /// <summary>
        /// The class never assigns either dependency, so both must be supplied from outside before
        /// use; otherwise every member here throws NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IEmergencyManagementGetControlFlagsCommandFactory _commandFactory;
        
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<EmergencyManagementControlFlags> GetEmControlFlagsAsync()
        {
            IPiccoloCommand<EmergencyManagementControlFlags> command = _commandFactory.CreateCommand();
            // ConfigureAwait(false) lets the continuation run on any thread, which is harmless
            // since only a return follows.
            EmergencyManagementControlFlags controlFlags = await _commandProcessor.ExecuteCommandAsync<EmergencyManagementControlFlags>
                                                               (command).ConfigureAwait(false);
            return controlFlags;
        }

    }
}
