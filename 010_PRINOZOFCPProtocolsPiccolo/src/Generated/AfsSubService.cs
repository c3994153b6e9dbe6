/*
 * Exposes the AFS command set of a Piccolo connection as one property per command. Each property
 * passes ThreadSafe.LazyInit a reference to its own backing field and a factory for the command
 * object. Most commands are built from the same three values: the command processor, the AFS
 * capability set and the logger. ReadLogV1 and ClearBleFaultLogV1 are built differently, as
 * wrappers over the objects returned by InternalReadLogV1 and InternalClearBleFaultLogV1. Those
 * wrappers share the same processor. The constructor only stores its inputs, so every command
 * object comes from a property getter.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    /// <summary>
    /// Implements both the public and the internal sub-service interfaces, so the internal commands
    /// live next to the public ones that wrap them.
    /// </summary>
    internal class AfsSubService : IAfsSubService, IInternalAfsSubService
    {
        private readonly Version _protocolVersion;
        /// <summary>
        /// Every command built here, including both wrappers, receives this one processor, so all
        /// AFS traffic from this sub-service goes through it.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// The same set object is passed to each non-wrapper command constructor. Any use of the
        /// capability values is left to those commands.
        /// </summary>
        private readonly ISet<int> _afsCapabilities;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Backing fields for the public commands. Each is touched only by its matching property
        /// through ThreadSafe.LazyInit and starts out null.
        /// </summary>
        private IAfsCheckFileV1Command _checkFileV1Command;
        private IAfsCheckV1Command _checkV1Command;
        private IAfsClearBleFaultLogV1Command _clearBleFaultLogV1Command;
        private IAfsClearExceptionTraceV1Command _clearExceptionTraceV1Command;
        private IAfsCloseFileV1Command _closeFileV1Command;
        private IAfsEraseExceptionLogV1Command _eraseExceptionLogV1Command;
        private IAfsEraseLogV1Command _eraseLogV1Command;
        private IAfsEraseV1Command _eraseV1Command;
        private IAfsGetAttributesV1Command _getAttributesV1Command;
        private IAfsGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IAfsGetDirectoryV1Command _getDirectoryV1Command;
        private IAfsGetFileAttributesV1Command _getFileAttributesV1Command;
        private IAfsGetVersionV1Command _getVersionV1Command;
        private IAfsMountV1Command _mountV1Command;
        private IAfsOpenFileV1Command _openFileV1Command;
        private IAfsProgramV1Command _programV1Command;
        private IAfsReadBatteryUsageLogV1Command _readBatteryUsageLogV1Command;
        private IAfsReadBleBisRecordsV1Command _readBleBisRecordsV1Command;
        private IAfsReadBleBondKeysV1Command _readBleBondKeysV1Command;
        private IAfsReadBleFaultLogV1Command _readBleFaultLogV1Command;
        private IAfsReadDfuPackageV1Command _readDfuPackageV1Command;
        private IAfsReadDirectoryV1Command _readDirectoryV1Command;
        private IAfsReadExceptionLogV1Command _readExceptionLogV1Command;
        private IAfsReadExceptionTraceV1Command _readExceptionTraceV1Command;
        private IAfsReadFileV1Command _readFileV1Command;
        private IAfsReadImageSegmentLogV1Command _readImageSegmentLogV1Command;
        private IAfsReadLogV1Command _readLogV1Command;
        private IAfsReadNewBatteryLogV1Command _readNewBatteryLogV1Command;
        private IAfsReadSystemEventLogV1Command _readSystemEventLogV1Command;
        private IAfsReadV1Command _readV1Command;
        private IAfsReadWirelessPerformanceLogV1Command _readWirelessPerformanceLogV1Command;
        private IAfsWriteFileV1Command _writeFileV1Command;
        private IAfsWriteLogV1Command _writeLogV1Command;
        private IAfsWriteV1Command _writeV1Command;

        /// <summary>
        /// Backing fields for the two internal commands, kept apart from the public ones. The
        /// wrapper properties read them only through the InternalClearBleFaultLogV1 and
        /// InternalReadLogV1 getters.
        /// </summary>
        private IInternalAfsClearBleFaultLogV1Command _internalClearBleFaultLogV1Command;
        private IInternalAfsReadLogV1Command _internalReadLogV1Command;

        /// <summary>
        /// The factory reads InternalReadLogV1 rather than constructing an internal command itself,
        /// so the wrapper is built on whatever object that property holds in
        /// _internalReadLogV1Command. It gets the processor but not the capability set or logger.
        /// </summary>
        public IAfsReadLogV1Command ReadLogV1 => ThreadSafe.LazyInit(ref _readLogV1Command, () => new AfsReadLogV1Command(InternalReadLogV1, _commandProcessor));

        /// <summary>
        /// As with ReadLogV1, the wrapper is built on the object returned by
        /// InternalClearBleFaultLogV1. Its IsSupported and CreateCommand therefore defer to that
        /// internal command, and it sends through _commandProcessor.
        /// </summary>
        public IAfsClearBleFaultLogV1Command ClearBleFaultLogV1 => ThreadSafe.LazyInit(ref _clearBleFaultLogV1Command, () => new AfsClearBleFaultLogV1Command(InternalClearBleFaultLogV1, _commandProcessor));

        /// <summary>
        /// Stores its arguments without checking them and creates no commands. A null here would
        /// reach the command constructors only when a property is first read.
        /// </summary>
        public AfsSubService(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> afsCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _afsCapabilities = afsCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// From here on, each public property has the same form. Only the field, the interface and
        /// the concrete type change, and the factory always receives processor, capabilities and
        /// logger in that order.
        /// </summary>
        public IAfsCheckFileV1Command CheckFileV1 => ThreadSafe.LazyInit(ref _checkFileV1Command, () => new AfsCheckFileV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsCheckV1Command CheckV1 => ThreadSafe.LazyInit(ref _checkV1Command, () => new AfsCheckV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsClearExceptionTraceV1Command ClearExceptionTraceV1 => ThreadSafe.LazyInit(ref _clearExceptionTraceV1Command, () => new AfsClearExceptionTraceV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsCloseFileV1Command CloseFileV1 => ThreadSafe.LazyInit(ref _closeFileV1Command, () => new AfsCloseFileV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsEraseExceptionLogV1Command EraseExceptionLogV1 => ThreadSafe.LazyInit(ref _eraseExceptionLogV1Command, () => new AfsEraseExceptionLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsEraseLogV1Command EraseLogV1 => ThreadSafe.LazyInit(ref _eraseLogV1Command, () => new AfsEraseLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// EraseV1 and the other erase commands differ from their neighbours only in the concrete
        /// type created. This sub-service adds no guard or confirmation step before them.
        /// </summary>
        public IAfsEraseV1Command EraseV1 => ThreadSafe.LazyInit(ref _eraseV1Command, () => new AfsEraseV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsGetAttributesV1Command GetAttributesV1 => ThreadSafe.LazyInit(ref _getAttributesV1Command, () => new AfsGetAttributesV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new AfsGetCapabilitiesV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsGetDirectoryV1Command GetDirectoryV1 => ThreadSafe.LazyInit(ref _getDirectoryV1Command, () => new AfsGetDirectoryV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsGetFileAttributesV1Command GetFileAttributesV1 => ThreadSafe.LazyInit(ref _getFileAttributesV1Command, () => new AfsGetFileAttributesV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsGetVersionV1Command GetVersionV1 => ThreadSafe.LazyInit(ref _getVersionV1Command, () => new AfsGetVersionV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsMountV1Command MountV1 => ThreadSafe.LazyInit(ref _mountV1Command, () => new AfsMountV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsOpenFileV1Command OpenFileV1 => ThreadSafe.LazyInit(ref _openFileV1Command, () => new AfsOpenFileV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// ProgramV1 is built exactly like the read and query commands. Any difference in behaviour
        /// comes from AfsProgramV1Command itself, not from this factory.
        /// </summary>
        public IAfsProgramV1Command ProgramV1 => ThreadSafe.LazyInit(ref _programV1Command, () => new AfsProgramV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadBatteryUsageLogV1Command ReadBatteryUsageLogV1 => ThreadSafe.LazyInit(ref _readBatteryUsageLogV1Command, () => new AfsReadBatteryUsageLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadBleBisRecordsV1Command ReadBleBisRecordsV1 => ThreadSafe.LazyInit(ref _readBleBisRecordsV1Command, () => new AfsReadBleBisRecordsV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadBleBondKeysV1Command ReadBleBondKeysV1 => ThreadSafe.LazyInit(ref _readBleBondKeysV1Command, () => new AfsReadBleBondKeysV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadBleFaultLogV1Command ReadBleFaultLogV1 => ThreadSafe.LazyInit(ref _readBleFaultLogV1Command, () => new AfsReadBleFaultLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// ReadDfuPackageV1 follows the shared three-argument pattern. Unlike ReadLogV1, it has no
        /// internal counterpart here.
        /// </summary>
        public IAfsReadDfuPackageV1Command ReadDfuPackageV1 => ThreadSafe.LazyInit(ref _readDfuPackageV1Command, () => new AfsReadDfuPackageV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadDirectoryV1Command ReadDirectoryV1 => ThreadSafe.LazyInit(ref _readDirectoryV1Command, () => new AfsReadDirectoryV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadExceptionLogV1Command ReadExceptionLogV1 => ThreadSafe.LazyInit(ref _readExceptionLogV1Command, () => new AfsReadExceptionLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadExceptionTraceV1Command ReadExceptionTraceV1 => ThreadSafe.LazyInit(ref _readExceptionTraceV1Command, () => new AfsReadExceptionTraceV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadFileV1Command ReadFileV1 => ThreadSafe.LazyInit(ref _readFileV1Command, () => new AfsReadFileV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadImageSegmentLogV1Command ReadImageSegmentLogV1 => ThreadSafe.LazyInit(ref _readImageSegmentLogV1Command, () => new AfsReadImageSegmentLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadNewBatteryLogV1Command ReadNewBatteryLogV1 => ThreadSafe.LazyInit(ref _readNewBatteryLogV1Command, () => new AfsReadNewBatteryLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadSystemEventLogV1Command ReadSystemEventLogV1 => ThreadSafe.LazyInit(ref _readSystemEventLogV1Command, () => new AfsReadSystemEventLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// ReadV1 is the generic read command. It has its own field and object, separate from the
        /// specialised log readers above.
        /// </summary>
        public IAfsReadV1Command ReadV1 => ThreadSafe.LazyInit(ref _readV1Command, () => new AfsReadV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsReadWirelessPerformanceLogV1Command ReadWirelessPerformanceLogV1 => ThreadSafe.LazyInit(ref _readWirelessPerformanceLogV1Command, () => new AfsReadWirelessPerformanceLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsWriteFileV1Command WriteFileV1 => ThreadSafe.LazyInit(ref _writeFileV1Command, () => new AfsWriteFileV1Command(_commandProcessor, _afsCapabilities, _logger));

        public IAfsWriteLogV1Command WriteLogV1 => ThreadSafe.LazyInit(ref _writeLogV1Command, () => new AfsWriteLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// WriteV1 is the last public command. Adding a command means adding a field above and a
        /// property here in the same pattern.
        /// </summary>
        public IAfsWriteV1Command WriteV1 => ThreadSafe.LazyInit(ref _writeV1Command, () => new AfsWriteV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// Built with the same three values as the public commands. ClearBleFaultLogV1 wraps the
        /// object this getter returns, so both go through _internalClearBleFaultLogV1Command.
        /// </summary>
        public IInternalAfsClearBleFaultLogV1Command InternalClearBleFaultLogV1 => ThreadSafe.LazyInit(ref _internalClearBleFaultLogV1Command, () => new InternalAfsClearBleFaultLogV1Command(_commandProcessor, _afsCapabilities, _logger));

        /// <summary>
        /// Built like InternalClearBleFaultLogV1. ReadLogV1 calls this getter inside its factory,
        /// so reading ReadLogV1 also goes through _internalReadLogV1Command.
        /// </summary>
        public IInternalAfsReadLogV1Command InternalReadLogV1 => ThreadSafe.LazyInit(ref _internalReadLogV1Command, () => new InternalAfsReadLogV1Command(_commandProcessor, _afsCapabilities, _logger));
    }
}
