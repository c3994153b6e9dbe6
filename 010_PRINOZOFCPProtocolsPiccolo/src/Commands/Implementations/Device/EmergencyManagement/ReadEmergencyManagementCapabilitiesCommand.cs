/*
 * Asks the device which emergency management command codes it supports. The factory builds a
 * command whose result is a set of integers, and the processor executes it. That result is
 * returned as is, with no copying or filtering here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetCapabilitiesV1 instead.")]
    public class ReadEmergencyManagementCapabilitiesCommand : IReadEmergencyManagementCapabilitiesCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadEmergencyManagementCapabilitiesCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Returns the same ISet instance the processor produced, so this class does not isolate
        /// the caller from changes to it.
        /// </summary>
        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand();
            return await _commandProcessor.ExecuteCommandAsync<ISet<int>>(command).ConfigureAwait(false);
        }
        
    }
    


}
