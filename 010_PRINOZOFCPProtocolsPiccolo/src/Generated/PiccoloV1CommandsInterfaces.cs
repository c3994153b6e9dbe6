/*
 * Declares the contracts for a family of versioned commands, the responses they produce, the
 * frames inside those responses, and one file-change notification. Each command interface extends
 * IIsSupportedCommand and pairs a CreateCommand factory with an async method. The factory returns
 * an IPiccoloCommand typed by the command's result, and the async method usually takes the same
 * arguments. When the result type is INullResponse, the async method returns a plain Task.
 * Responses expose parsed fields alongside GetBytes. List-shaped responses add a Frames list whose
 * entries convert to a specific record kind through their As... methods. IAfsEventsManager reaches
 * the FileChanged manager, whose event delivers IAfsFileChangedV1Notification values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.ComponentFramework.Utils;


#pragma warning disable CS1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region AFS CreateCommands Definitions
    //AFS Commands
    public interface IAfsGetDirectoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// CreateCommand returns a command whose result type is IAfsGetDirectoryV1BaseResponse.
        /// GetDirectoryAsync takes the same empty argument list and returns a Task of that same
        /// type, so both paths end in one response shape.
        /// </summary>
        IPiccoloCommand<IAfsGetDirectoryV1BaseResponse> CreateCommand();
        Task<IAfsGetDirectoryV1BaseResponse> GetDirectoryAsync();
    }
    public interface IAfsGetFileAttributesV1Command : IIsSupportedCommand
    {
        IPiccoloCommand<IAfsGetFileAttributesV1Response> CreateCommand();
        Task<IAfsGetFileAttributesV1Response> GetFileAttributesAsync();
    }
    public interface IAfsGetAttributesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The triple fileId, fileTypeId and readActivePartition names a file here. The same
        /// triple, in the same order, starts the arguments of ProgramAsync, EraseAsync and
        /// CheckAsync, so a value built for one of them can be reused for the others.
        /// </summary>
        IPiccoloCommand<IAfsGetAttributesV1Response> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition);
        Task<IAfsGetAttributesV1Response> GetAttributesAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition);
    }
    public interface IAfsGetVersionV1Command : IIsSupportedCommand
    {
        IPiccoloCommand<Version> CreateCommand();
        Task<Version> GetVersionAsync();
    }
    public interface IAfsMountV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The result is an AfsReturnCodes value rather than a response object, so callers inspect
        /// the code itself to learn how the mount went.
        /// </summary>
        IPiccoloCommand<AfsReturnCodes> CreateCommand(AfsMountPartitionsV1 partition);
        Task<AfsReturnCodes> MountAsync(AfsMountPartitionsV1 partition);
    }
    public interface IAfsOpenFileV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// CreateCommand accepts only a single uint filespec. The separate fileId plus fileTypeId
        /// form exists only as an async overload, and here fileId is uint while the attribute
        /// commands use ushort.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(uint filespec, AfsOpenModesV1 mode);
        Task OpenFileAsync(uint fileId, FileTypeIds fileTypeId, AfsOpenModesV1 mode);
        Task OpenFileAsync(uint filespec, AfsOpenModesV1 mode);
    }
    public interface IAfsCloseFileV1Command : IIsSupportedCommand
    {
        IPiccoloCommand<INullResponse> CreateCommand();
        Task CloseFileAsync();
    }
    public interface IAfsGetCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The result is an ISet&lt;int&gt;, so repeated capability numbers collapse to one entry
        /// and the contract promises no ordering.
        /// </summary>
        IPiccoloCommand<ISet<int>> CreateCommand();
        Task<ISet<int>> GetCapabilitiesAsync();
    }
    public interface IAfsClearBleFaultLogV1Command : IIsSupportedCommand
    {
        IPiccoloCommand<INullResponse> CreateCommand();
        Task ClearBleFaultLogAsync();
    }
    public interface IAfsEraseLogV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Taking LogFileIds instead of a ushort limits this command at compile time to the ids
        /// that enum names, although any int can still be cast to it.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(LogFileIds fileId);
        Task EraseLogAsync(LogFileIds fileId);
    }
    public interface IAfsProgramV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The data is passed as IReadOnlyList&lt;byte&gt;, so this interface offers no way to
        /// modify the caller's list. The uint offset says where within the named file the bytes go.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data);
        Task ProgramAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, IReadOnlyList<byte> data);
    }
    public interface IAfsEraseV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Both offset and length are uint, so the span is described by a start and a size rather
        /// than by a start and an end.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length);
        Task EraseAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length);
    }
    public interface IAfsEraseExceptionLogV1Command : IIsSupportedCommand
    {
        IPiccoloCommand<INullResponse> CreateCommand();
        Task EraseExceptionLogAsync();
    }
    public interface IAfsClearExceptionTraceV1Command : IIsSupportedCommand
    {
        IPiccoloCommand<INullResponse> CreateCommand(uint offset);
        Task ClearExceptionTraceAsync(uint offset);
    }
    public interface IAfsCheckV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Check takes exactly the five arguments of Erase and returns a ushort. A caller can
        /// therefore erase and check the same region with one set of values.
        /// </summary>
        IPiccoloCommand<ushort> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length);
        Task<ushort> CheckAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length);
    }
    public interface IAfsCheckFileV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The argument order here is length then offset, the reverse of CheckAsync's offset then
        /// length. Because both are uint, swapped arguments compile silently.
        /// </summary>
        IPiccoloCommand<ushort> CreateCommand(uint length, uint offset);
        Task<ushort> CheckFileAsync(uint length, uint offset);
    }
    public interface IAfsReadBatteryUsageLogV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The index is a signed Int16 while numRecords is an unsigned UInt16. A record count above
        /// 32767 fits numRecords but would not fit index.
        /// </summary>
        IPiccoloCommand<IAfsReadBatteryUsageLogV1BaseResponse> CreateCommand(
            Int16 index,
            UInt16 numRecords
        );

        Task<IAfsReadBatteryUsageLogV1BaseResponse> ReadBatteryUsageLogAsync(
            Int16 index,
            UInt16 numRecords
        );
    }
    #endregion
    #region AFS Interfaces Definitions
    //AFS Interfaces
    public interface IAfsGetDirectoryV1BaseResponse
    {
        /// <summary>
        /// Count is declared separately from Frames, and nothing in this contract makes it equal
        /// Frames.Count. Code that needs the number of parsed frames should read the list itself.
        /// </summary>
        UInt16 Count { get; }
        /// <summary>
        /// The raw bytes are offered twice, as the ResponseBytes property and through GetBytes().
        /// The interface does not say whether the two return the same content.
        /// </summary>
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsGetDirectoryV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
    public interface IAfsGetFileAttributesV1Response
    {
        UInt16 Id { get; }
        FileTypeIds TypeId { get; }
        UInt32 Locator { get; }
        UInt32 FileLength { get; }
        Boolean Last { get; }
        Boolean Failsafe { get; }
        Boolean Backup { get; }
        Boolean Log { get; }
        Boolean Preservable { get; }
        Byte RecordSize { get; }
        Byte Major { get; }
        Byte Minor { get; }
        UInt16 Crc { get; }
        IReadOnlyList<byte> GetBytes();
    }
    /// <summary>
    /// This interface has exactly the same members as IAfsGetFileAttributesV1Response but is a
    /// distinct type. A value of one cannot be passed where the other is expected without
    /// conversion.
    /// </summary>
    public interface IAfsGetAttributesV1Response
    {
        UInt16 Id { get; }
        FileTypeIds TypeId { get; }
        UInt32 Locator { get; }
        UInt32 FileLength { get; }
        Boolean Last { get; }
        Boolean Failsafe { get; }
        Boolean Backup { get; }
        Boolean Log { get; }
        Boolean Preservable { get; }
        Byte RecordSize { get; }
        Byte Major { get; }
        Byte Minor { get; }
        UInt16 Crc { get; }
        IReadOnlyList<byte> GetBytes();
    }
    public interface IAfsReadBatteryUsageLogV1BaseResponse
    {
        /// <summary>
        /// RecordSize here is UInt16, whereas the file attribute responses carry RecordSize as a
        /// Byte.
        /// </summary>
        UInt16 RecordsRead { get; }
        UInt16 RecordSize { get; }
        Byte Major { get; }
        Byte Minor { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadBatteryUsageLogV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
    //frames
    public interface IAfsGetDirectoryV1Frame
    {
        FileTypeIds FileTypeId { get; }
        IReadOnlyList<byte> GetBytes();
    }
    public interface IAfsGetDirectoryV1BaseFrame : IAfsGetDirectoryV1Frame
    {
        /// <summary>
        /// A directory frame is read by first choosing a view. Default views expose FileId as
        /// UInt16, while log views expose FileId as LogFileIds, so the same property name has a
        /// different type depending on the view chosen.
        /// </summary>
        IAfsGetDirectoryV1DefaultFrame AsDefaultFrame();
        IAfsGetDirectoryV1LogFrame AsLogFrame();
        IAfsGetDirectoryV1DefaultBaseFrame AsDefaultBaseFrame();
        IAfsGetDirectoryV1LogBaseFrame AsLogBaseFrame();
    }
    public interface IAfsGetDirectoryV1DefaultBaseFrame : IAfsGetDirectoryV1BaseFrame
    {
        UInt16 FileId { get; }
    }
    public interface IAfsGetDirectoryV1LogBaseFrame : IAfsGetDirectoryV1BaseFrame
    {
        LogFileIds FileId { get; }
    }
    public interface IAfsReadBatteryUsageLogV1Frame
    {
        UInt16 Voltage { get; }
        Byte Level { get; }
        Byte BootCount { get; }
        BatteryLogRecordTypes RecordType { get; }
        IReadOnlyList<byte> GetBytes();
    }
    /// <summary>
    /// The default and shutdown base frames declare the same five properties. The shutdown frame
    /// adds TryGetStateOfCharge on top of them.
    /// </summary>
    public interface IAfsReadBatteryUsageLogV1DefaultBaseFrame : IAfsReadBatteryUsageLogV1BaseFrame
    {
        Byte BleStreaming { get; }
        Byte NfmiStreaming { get; }
        double AudioOutputPower { get; }
        ShutdownReasons ShutdownReason { get; }
        Byte Interval { get; }
    }
    public interface IAfsReadBatteryUsageLogV1PeriodicBaseFrame : IAfsReadBatteryUsageLogV1BaseFrame
    {
        Byte BleStreaming { get; }
        Byte NfmiStreaming { get; }
        double AudioOutputPower { get; }
        /// <summary>
        /// On the base frames, state of charge is reachable only through this Try pattern, which
        /// returns false when no value is available. The V2a, V3, V4 and V4a frame interfaces
        /// instead expose StateOfCharge as a plain Byte property.
        /// </summary>
        bool TryGetStateOfCharge(out Byte value);
    }
    public interface IAfsReadBatteryUsageLogV1StartupBaseFrame : IAfsReadBatteryUsageLogV1BaseFrame
    {
        bool TryGetStateOfCharge(out Byte value);
        bool TryGetDateTime(out UInt32 value);
        /// <summary>
        /// The two TryGetDateTime overloads differ only in the out type, so the compiler picks one
        /// from the declared variable: UInt32 for the raw value, DateTimeOffset for a converted
        /// one.
        /// </summary>
        bool TryGetDateTime(out DateTimeOffset value);
    }
    public interface IAfsReadBatteryUsageLogV1ShutdownBaseFrame : IAfsReadBatteryUsageLogV1BaseFrame
    {
        Byte BleStreaming { get; }
        Byte NfmiStreaming { get; }
        double AudioOutputPower { get; }
        ShutdownReasons ShutdownReason { get; }
        Byte Interval { get; }
        bool TryGetStateOfCharge(out Byte value);
    }

    /// <summary>
    /// Represents a battery usage log record
    /// </summary>
    public interface IAfsReadBatteryUsageLogV1BaseFrame : IAfsReadBatteryUsageLogV1Frame
    {
        /// <summary>
        /// Each As... method returns one typed view of the same record, covering default, periodic,
        /// shutdown, startup and timestamp kinds and their V2a to V4a variants. The As...BaseFrame
        /// methods at the end return the shared per-kind views instead.
        /// </summary>
        IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame();
        IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame();
        IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame();
        IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame();
        IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame();
        IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame();
        IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame();
        IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame();
        IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame();
        IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame();
        IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame();
        IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame();
        IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame();
        IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame();
        IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame();
        IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame();
        IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame();
        IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame();
        IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame();
        IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame();
        IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame();
        IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame();
    }
    public interface IAfsReadBatteryUsageLogV1PeriodicV2aFrame : IAfsReadBatteryUsageLogV1PeriodicBaseFrame
    {
        /// <summary>
        /// Every versioned periodic, shutdown and startup frame below repeats this one Byte
        /// StateOfCharge member over its base frame. StartupV3 is the only one that adds another
        /// member.
        /// </summary>
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1PeriodicV3Frame : IAfsReadBatteryUsageLogV1PeriodicBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1PeriodicV4Frame : IAfsReadBatteryUsageLogV1PeriodicBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1PeriodicV4aFrame : IAfsReadBatteryUsageLogV1PeriodicBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1ShutdownV2aFrame : IAfsReadBatteryUsageLogV1ShutdownBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1ShutdownV3Frame : IAfsReadBatteryUsageLogV1ShutdownBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1ShutdownV4Frame : IAfsReadBatteryUsageLogV1ShutdownBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1ShutdownV4aFrame : IAfsReadBatteryUsageLogV1ShutdownBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1StartupV2aFrame : IAfsReadBatteryUsageLogV1StartupBaseFrame
    {
        Byte StateOfCharge { get; }
    }
    public interface IAfsReadBatteryUsageLogV1StartupV3Frame : IAfsReadBatteryUsageLogV1StartupBaseFrame
    {
        Byte StateOfCharge { get; }
        /// <summary>
        /// StartupV3 exposes the raw UInt32 DateTime directly, the same value type its startup base
        /// offers through TryGetDateTime(out UInt32).
        /// </summary>
        UInt32 DateTime { get; }
    }
    #endregion

    #region AFS Events Definitions
    //Unit Events Manager
    public interface IAfsEventsManager
    {
        IAfsFileChangedEventManager FileChanged { get; }
    }
    //Unit Events
    public interface IAfsFileChangedEventManager : IEnsEventManager
    {
        /// <summary>
        /// EventCode identifies which event this manager handles. Subscribers to
        /// FileChangedReceived get a notification carrying the changed file's UInt16 id and its
        /// FileTypeIds type.
        /// </summary>
        AFSGroupEventCode EventCode { get; }
        event EventHandler<IAfsFileChangedV1Notification> FileChangedReceived;
    }
    public interface IAfsFileChangedV1Notification
    {
        UInt16 FileId { get; }
        FileTypeIds FileTypeId { get; }
        IReadOnlyList<byte> GetBytes();
    }
    #endregion
}
