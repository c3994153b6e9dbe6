/*
 * Gathers the six emergency-management commands behind one subsystem object. Each command is a
 * property that hands ThreadSafe.LazyInit its backing field and a factory lambda. All the commands
 * share the constructor's command processor, logger and single emergency-management capability
 * set, so there is no second set to choose between.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EmergencyManagementSubsystem : IEmergencyManagementSubsystem
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// The one capability set handed to every command here, held by reference as passed in.
        /// </summary>
        private readonly ISet<int> _emergencyManagementCapabilities;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// No argument is checked, so a null processor, set or logger is passed on unchanged to the
        /// commands that are built from it.
        /// </summary>
        public EmergencyManagementSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> emergencyManagementCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _emergencyManagementCapabilities = emergencyManagementCapabilities;
            _logger = logger;
        }

        private IEmGetCapabilitiesV1Command _getCapabilitiesV1Command;
        /// <summary>
        /// Passing the field by ref lets LazyInit write the created command into it, and the lambda
        /// keeps construction out of the constructor; each property below repeats this.
        /// </summary>
        public IEmGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new EmGetCapabilitiesV1Command(_commandProcessor, _emergencyManagementCapabilities, _logger));
        
        private IEmGetControlFlagsV1Command _getControlFlagsV1Command;
        public IEmGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () => new EmGetControlFlagsV1Command(_commandProcessor, _emergencyManagementCapabilities, _logger));
        
        private IEmGetStatusV1Command _getStatusV1Command;
        public IEmGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new EmGetStatusV1Command(_commandProcessor, _emergencyManagementCapabilities, _logger));
        
        private IEmNoOpV1Command _noOpV1Command;
        public IEmNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, () => new EmNoOpV1Command(_commandProcessor, _emergencyManagementCapabilities, _logger));
        
        private IEmPostEventV1Command _postEventV1Command;
        public IEmPostEventV1Command PostEventV1 => ThreadSafe.LazyInit(ref _postEventV1Command, () => new EmPostEventV1Command(_commandProcessor, _emergencyManagementCapabilities, _logger));
        
        private IEmSetControlFlagsV1Command _setControlFlagsV1Command;
        public IEmSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () => new EmSetControlFlagsV1Command(_commandProcessor, _emergencyManagementCapabilities, _logger));
    }
}
