/*
 * Collects the AFS command objects behind one service, with one read-only property per operation,
 * all at protocol version V1. A caller takes a command from here and then either awaits its Async
 * method or builds its IPiccoloCommand. The property type fixes which arguments and result each
 * operation uses.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsSubService
    {
        /// <summary>
        /// ReadLogV1 reads any log picked by LogFileIds and returns AfsLogRecords. Specialised
        /// reads such as ReadSystemEventLogV1 return typed responses with decoded frames.
        /// </summary>
        IAfsReadLogV1Command ReadLogV1 { get; }
        IAfsClearBleFaultLogV1Command ClearBleFaultLogV1 { get; }
        IAfsCheckFileV1Command CheckFileV1 { get; }
        IAfsCheckV1Command CheckV1 { get; }
        IAfsClearExceptionTraceV1Command ClearExceptionTraceV1 { get; }
        IAfsCloseFileV1Command CloseFileV1 { get; }
        IAfsEraseExceptionLogV1Command EraseExceptionLogV1 { get; }
        IAfsEraseLogV1Command EraseLogV1 { get; }
        IAfsEraseV1Command EraseV1 { get; }
        IAfsGetAttributesV1Command GetAttributesV1 { get; }
        IAfsGetCapabilitiesV1Command GetCapabilitiesV1 { get; }
        IAfsGetDirectoryV1Command GetDirectoryV1 { get; }
        IAfsGetFileAttributesV1Command GetFileAttributesV1 { get; }
        IAfsGetVersionV1Command GetVersionV1 { get; }
        IAfsMountV1Command MountV1 { get; }
        IAfsOpenFileV1Command OpenFileV1 { get; }
        IAfsProgramV1Command ProgramV1 { get; }
        IAfsReadBatteryUsageLogV1Command ReadBatteryUsageLogV1 { get; }
        IAfsReadBleBisRecordsV1Command ReadBleBisRecordsV1 { get; }
        IAfsReadBleBondKeysV1Command ReadBleBondKeysV1 { get; }
        IAfsReadBleFaultLogV1Command ReadBleFaultLogV1 { get; }
        IAfsReadDfuPackageV1Command ReadDfuPackageV1 { get; }
        IAfsReadDirectoryV1Command ReadDirectoryV1 { get; }
        IAfsReadExceptionLogV1Command ReadExceptionLogV1 { get; }
        IAfsReadExceptionTraceV1Command ReadExceptionTraceV1 { get; }
        IAfsReadFileV1Command ReadFileV1 { get; }
        IAfsReadImageSegmentLogV1Command ReadImageSegmentLogV1 { get; }
        IAfsReadNewBatteryLogV1Command ReadNewBatteryLogV1 { get; }
        IAfsReadSystemEventLogV1Command ReadSystemEventLogV1 { get; }
        /// <summary>
        /// ReadV1 and WriteV1 address a file by id and type. ReadFileV1 and WriteFileV1 take no
        /// file id, only offsets, lengths or data.
        /// </summary>
        IAfsReadV1Command ReadV1 { get; }
        IAfsReadWirelessPerformanceLogV1Command ReadWirelessPerformanceLogV1 { get; }
        IAfsWriteFileV1Command WriteFileV1 { get; }
        IAfsWriteLogV1Command WriteLogV1 { get; }
        IAfsWriteV1Command WriteV1 { get; }
    }
}
