/*
 * Gives callers one entry point to five command objects, each built on first use and then kept for
 * reuse. Every command is constructed with the same three inputs: the command processor, the
 * capability set and the logger that were passed to the constructor. Each property hands its cache
 * field and a factory lambda to LazyInit, and the properties do not depend on one another, so they
 * can be read in any order.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Logging;
    using System;
    using System.Collections.Generic;
    using static PRINOZO.Common.Extensions.System.ThreadSafe;
    
    internal class SmartRemindersSubsystem : ISmartRemindersSubsystem
    {
        private readonly Version _protocolVersion;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// The same set reference is handed to every command this class creates. The class itself
        /// never reads or changes the set.
        /// </summary>
        private readonly ISet<Int32> _smartRemindersCapabilities;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// These cache fields start out null. Each one is filled the first time its property is
        /// read, and later reads return that same instance.
        /// </summary>
        private ISrGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private ISrGetControlFlagsV1Command _getControlFlagsV1Command;
        private ISrGetStatusV1Command _getStatusV1Command;
        private ISrNoOpV1Command _noOpV1Command;
        private ISrSetControlFlagsV1Command _setControlFlagsV1Command;
        
        /// <summary>
        /// The arguments are stored as given, with no null checks. A null value is only passed on
        /// to a command constructor when that command is first requested.
        /// </summary>
        public SmartRemindersSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<Int32> smartRemindersCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _smartRemindersCapabilities = smartRemindersCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// Vanilla implementation of command GET CAPABILITIES V1
        /// </summary>        
        public ISrGetCapabilitiesV1Command GetCapabilitiesV1 => LazyInit(ref _getCapabilitiesV1Command, () => new SrGetCapabilitiesV1Command(_commandProcessor, _smartRemindersCapabilities, _logger));
        /// <summary>
        /// Vanilla implementation of command GET CONTROL FLAGS V1
        /// </summary>        
        public ISrGetControlFlagsV1Command GetControlFlagsV1 => LazyInit(ref _getControlFlagsV1Command, () => new SrGetControlFlagsV1Command(_commandProcessor, _smartRemindersCapabilities, _logger));
        /// <summary>
        /// Vanilla implementation of command GET STATUS V1
        /// </summary>        
        public ISrGetStatusV1Command GetStatusV1 => LazyInit(ref _getStatusV1Command, () => new SrGetStatusV1Command(_commandProcessor, _smartRemindersCapabilities, _logger));
        /// <summary>
        /// Vanilla implementation of command NO OP V1
        /// </summary>        
        public ISrNoOpV1Command NoOpV1 => LazyInit(ref _noOpV1Command, () => new SrNoOpV1Command(_commandProcessor, _smartRemindersCapabilities, _logger));
        /// <summary>
        /// Vanilla implementation of command SET CONTROL FLAGS V1
        /// </summary>        
        public ISrSetControlFlagsV1Command SetControlFlagsV1 => LazyInit(ref _setControlFlagsV1Command, () => new SrSetControlFlagsV1Command(_commandProcessor, _smartRemindersCapabilities, _logger));
    }
}
