/*
 * Bundles the debug commands behind one subsystem object. Each command is a property that hands
 * ThreadSafe.LazyInit a private backing field and a factory, and keeps the result in that field.
 * Every command shares the command processor and logger given to the constructor and gets one of
 * two capability sets. The QSpy object-id and record-id capability commands get the device
 * capability set, and all the other commands here get the debug capability set. Callers reach a
 * command by reading its property, so nothing needs calling beyond construction.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DebugSubsystem : IDebugSubsystem
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Capability set passed only to the two QSpy id-capability commands; the other commands
        /// never receive it.
        /// </summary>
        private readonly ISet<int> _deviceCapabilities;
        /// <summary>
        /// Capability set shared by every command here except the two QSpy id-capability commands.
        /// </summary>
        private readonly ISet<int> _debugCapabilities;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Stores the arguments as given, with no null checks. The sets are kept by reference, so
        /// any later change to them is seen through the same objects that the commands are built
        /// with.
        /// </summary>
        public DebugSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> deviceCapabilities, ISet<int> debugCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _deviceCapabilities = deviceCapabilities;
            _debugCapabilities = debugCapabilities;
            _logger = logger;
        }

        private IDebugFilterQSpyObjectV1Command _filterQSpyObjectV1Command;
        /// <summary>
        /// Passing the field by ref lets LazyInit write the created command into it, and the lambda
        /// keeps construction out of the constructor; every property below follows this pattern.
        /// </summary>
        public IDebugFilterQSpyObjectV1Command FilterQSpyObjectV1 => ThreadSafe.LazyInit(ref _filterQSpyObjectV1Command, () => new DebugFilterQSpyObjectV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugFilterQSpyRecordV1Command _filterQSpyRecordV1Command;
        public IDebugFilterQSpyRecordV1Command FilterQSpyRecordV1 => ThreadSafe.LazyInit(ref _filterQSpyRecordV1Command, () => new DebugFilterQSpyRecordV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugGetCapabilitiesV1Command _getCapabilitiesV1Command;
        public IDebugGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new DebugGetCapabilitiesV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugGetControlFlagsV1Command _getControlFlagsV1Command;
        public IDebugGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () => new DebugGetControlFlagsV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugGetEnumInfoV1Command _getEnumInfoV1Command;
        public IDebugGetEnumInfoV1Command GetEnumInfoV1 => ThreadSafe.LazyInit(ref _getEnumInfoV1Command, () => new DebugGetEnumInfoV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugGetGroupInfoV1Command _getGroupInfoV1Command;
        public IDebugGetGroupInfoV1Command GetGroupInfoV1 => ThreadSafe.LazyInit(ref _getGroupInfoV1Command, () => new DebugGetGroupInfoV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugGetParameterInfoV1Command _getParameterInfoV1Command;
        public IDebugGetParameterInfoV1Command GetParameterInfoV1 => ThreadSafe.LazyInit(ref _getParameterInfoV1Command, () => new DebugGetParameterInfoV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugGetQSpyObjectIdCapabilitiesV1Command _getQSpyObjectIdCapabilitiesV1Command;
        /// <summary>
        /// Unlike its neighbours, this command and the record-id command below are built with the
        /// device capability set rather than the debug set.
        /// </summary>
        public IDebugGetQSpyObjectIdCapabilitiesV1Command GetQSpyObjectIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getQSpyObjectIdCapabilitiesV1Command, () => new DebugGetQSpyObjectIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        
        private IDebugGetQSpyRecordIdCapabilitiesV1Command _getQSpyRecordIdCapabilitiesV1Command;
        public IDebugGetQSpyRecordIdCapabilitiesV1Command GetQSpyRecordIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getQSpyRecordIdCapabilitiesV1Command, () => new DebugGetQSpyRecordIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        
        private IDebugGetStatusV1Command _getStatusV1Command;
        public IDebugGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new DebugGetStatusV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugNoOpV1Command _noOpV1Command;
        public IDebugNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, () => new DebugNoOpV1Command(_commandProcessor, _debugCapabilities, _logger));
        
        private IDebugSetControlFlagsV1Command _setControlFlagsV1Command;
        public IDebugSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () => new DebugSetControlFlagsV1Command(_commandProcessor, _debugCapabilities, _logger));
    }
}
