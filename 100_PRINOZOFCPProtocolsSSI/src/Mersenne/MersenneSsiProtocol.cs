/*
 * Builds the SSI command set for devices with application id 176, 178 or 189. CreateCommandSet
 * checks the id, starts a communication queue over the wired connection, wires an early group of
 * connection and status objects, and tries to enable auto-execute, whose result picks how
 * control-structure commands execute. It then builds the read, write, checksum, real-time data,
 * feedback-canceller, self-diagnostic and copy-memory commands. These are resolved together with
 * shared dependencies and wrapped in a collection limited to the capabilities the device reports.
 * Dispose releases the queue started there.
 */
namespace PRINOZO.FCP.Protocols.SSI.Mersenne
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.BufferLength;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.Commands.Implementations;
    using PRINOZO.FCP.Protocols.SSI.Mersenne.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired;
    using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
    using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
    using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
    using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;

    /// <summary>
    ///     Protocol for executing commands on the Mersenne 
    /// </summary>
    public class MersenneSsiProtocol : SsiProtocol
    {
        /// <summary>
        /// Protocol buffer length in bytes; the same 524 feeds both the constant length given to
        /// real-time data access and the real-time-dependent length among the commands.
        /// </summary>
        private const int SsiBufferSize = 524;
        /// <summary>
        /// Shared by the copy-memory structure formatting and its EEPROM boundary wrapper, so both
        /// treat addresses as 17 bits wide.
        /// </summary>
        private const int AddressSizeInBits = 17;

        /// <summary>
        /// IsProtocolApplicableToApplicationId matches only these three ids; 177, for example, is
        /// not listed and yields false.
        /// </summary>
        private static readonly int[] SupportedApplicationIds = { 176 /*0xB0*/, 178 /*0xB2*/, 189 /*0xBD*/ };

        /// <summary>
        /// Passed to real-time data access alongside the 524-byte protocol buffer length.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;

        /// <summary>
        /// Maps each capability bit the device reports to a Capability; the 28 keys are bits 0
        /// through 27, one bit each, so 0x00004000 stands for RealTimeData. The table goes to
        /// SsiGetCapabilitiesCommand, whose result limits which commands the final collection
        /// offers.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(28)
        {
            [0x00000001] = Capability.NoOp,
            [0x00000002] = Capability.Read,
            [0x00000004] = Capability.Write,
            [0x00000008] = Capability.Reset,
            [0x00000010] = Capability.BlockChecksum,
            [0x00000020] = Capability.DspEnable,
            [0x00000040] = Capability.CallSubprogram,
            [0x00000080] = Capability.EnableOutput,
            [0x00000100] = Capability.EnableFittingSession,
            [0x00000200] = Capability.RefreshMemory,
            [0x00000400] = Capability.ToggleSine,
            [0x00000800] = Capability.PlayIndicator,
            [0x00001000] = Capability.CopyMemory,
            [0x00002000] = Capability.RwBlock,
            [0x00004000] = Capability.RealTimeData,
            [0x00008000] = Capability.SetParameters,
            [0x00010000] = Capability.DataLog,
            [0x00020000] = Capability.SelfDiagnostics,
            [0x00040000] = Capability.StartToneSequence,
            [0x00080000] = Capability.ClearFBC,
            [0x00100000] = Capability.StartFBCInit,
            [0x00200000] = Capability.ReadWriteChecksum,
            [0x00400000] = Capability.RealEarMeasurements,
            [0x00800000] = Capability.ReadWriteChecksum2,
            [0x01000000] = Capability.RwBlock2,
            [0x02000000] = Capability.RwBlock3,
            [0x04000000] = Capability.RwBlock4,
            [0x08000000] = Capability.SendFirmwareVersion
        };

        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;
        private readonly int _applicationId;
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;

        /// <summary>
        /// Created and started in CreateCommandSet and disposed in Dispose; stays null until the
        /// command set is built.
        /// </summary>
        private ICommunicationQueue _deviceQueue;

        private bool _disposed; // To detect redundant calls

        /// <inheritdoc/>
        /// <param name="deviceConnection">Connection for communicating with the target device</param>
        /// <param name="applicationId">Device ApplicationID</param>
        /// <param name="logger">For logging warnings and trace messages</param>
        /// <param name="writeStrategiesCollectionOverride">
        ///     Override if you need to use a different collection of write strategies.
        ///     If unspecified, all write strategies native to the protocol will be used
        /// </param>
        public MersenneSsiProtocol(
            IWiredDeviceConnection deviceConnection,
            int applicationId,
            ICategorizedLogger logger,
            ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            // The constructor only stores its arguments; no device traffic happens until
            // CreateCommandSet.
            _connection = deviceConnection;
            _applicationId = applicationId;
            _logger = logger;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        /// <inheritdoc />
        /// <param name="applicationId">
        ///     Device ApplicationID
        /// </param>
        /// <returns>true if supports applicationId</returns>
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return SupportedApplicationIds.Contains(applicationId);
        }

        /// <summary>
        /// Looked up from the application id on each read; CreateCommandSet hands one result of it
        /// to SuppliedMemoryBankPropertyProvider.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties => SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // The id is checked before the queue is started or any connection wrapper exists.
            ValidateApplicationId(_applicationId);
            // The queue is named after the connection side and kept in a field so Dispose can stop
            // it.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();

            // Wraps the raw connection together with the queue; this one instance serves as both
            // send and receive side of the emulated exchange below.
            var transactionalWiredDeviceConnection = new TransactionalWiredDeviceConnection(_connection, _deviceQueue);
            var isBusyStatusBufferFlag = new IsBusyStatusBufferFlag(bit: 0x200);
            var emulateExchangeWithSendRecv = new EmulateExchangeWithSendRecv(transactionalWiredDeviceConnection, transactionalWiredDeviceConnection);
            var sendStatusCommand = new MersenneSsiRefreshStatusBySendStatusCommand();
            var status = new StatusBuffer(new byte[] { 0x00, 0x01 });

            // Wires the early objects to one another before TryEnableAutoExecute sends anything;
            // the send-status command was built with no connection or status buffer of its own.
            DependencyResolver.Resolve(
                new object[]
                {
                    transactionalWiredDeviceConnection,
                    isBusyStatusBufferFlag,
                    emulateExchangeWithSendRecv,
                    status,
                    sendStatusCommand,
                    _logger
                },
                null,
                null,
                null,
                _logger);

            // The outcome decides how ControlStructureCommandExecution runs commands, so every
            // command built on executeStructureProvider depends on whether this succeeded. Command
            // codes 0x40 and 0x41 enable and disable auto-execute.
            var autoExecuteIsEnabled = TryEnableAutoExecute(
                emulateExchangeWithSendRecv,
                status,
                new CommonAutoExecuteEnabledStatusToggle(enableAutoExecCommandCode: 0x40, disableAutoExecCommandCode: 0x041),
                sendStatusCommand,
                _logger);

            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(transactionalWiredDeviceConnection);
            var ssiChecksumSupport = new SsiChecksumSupportV1();

            var executeStructureProvider = new ControlStructureCommandExecution(autoExecuteIsEnabled);

            var startRealTimeDataCollection = new StartRealTimeDataCollectionCommand(executeStructureProvider);
            var stopRealTimeDataCollection = new StopRealTimeDataCollectionCommand(executeStructureProvider);

            var getSsiCapabilitiesCommand = new SsiGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);

            // V1 commands
            var commonFirmwareConfigurationCommand = new CommonFirmwareConfigurationCommandV1();

            // Starting and stopping real-time data collection are each wrapped so that a status
            // refresh through the send-status command accompanies the action.
            var realTimeDataAccess = RealTimeDataAccess.CreateControlStructureAccess(
                executeStructureProvider,
                sendStatusCommand.WrapActionWithRefresh(startRealTimeDataCollection.StartRealTimeDataCollection),
                sendStatusCommand.WrapActionWithRefresh(stopRealTimeDataCollection.StopRealTimeDataCollection),
                new ConstantProtocolBufferLength(SsiBufferSize),
                RealTimeDataBufferSize);

            // This flag on status bit 0x01 goes into the command list and into the buffer length
            // there, which starts from 524 bytes, depends on real-time data access and this flag,
            // and is then limited by the transactional connection.
            var realTimeDataActiveFlag = new RealTimeDataActiveStatusBufferFlag(bit: 0x01);

            var slaveCommandFormattingStrategyV1 = new SlaveCommandFormattingStrategyV1();

            // Copy-memory workspace size depends on the firmware configuration version: exactly
            // 5.1.5.0.0 gives 1688, while any other version, such as 5.1.4.0.0, gives 1588.
            Func<FirmwareConfigurationVersion, int> fwConfigWorkspaceSizer = 
                fwcVersion => 
                    fwcVersion.Equals(FirmwareConfigurationVersion.Parse("5.1.5.0.0")) 
                        ? 1688
                        : 1588;
            
            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
            // An override replaces the whole default set rather than adding to it. The default
            // shares one ModifiedRangesWriteStrategy instance between its own entry and the
            // gap-eliminating strategy.
            var writeStrategiesCollection = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(new IWriteStrategy[] {
                    modifiedRangesWriteStrategy,
                    new SpecificLocationsWriteStrategy(),
                    new SmallestRangeWriteStrategy(),
                    new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy),
                });

            // These take part in dependency resolution but are not put into the returned
            // collection.
            var orderedProtocolDependencies = new List<object>
            {
                emulateExchangeWithSendRecv,
                status,
                executeStructureProvider,
                getSsiCapabilitiesCommand,
                ssiChecksumSupport,
                _logger,
            };

            // Only these objects end up in the capability-constrained collection. Reads, writes,
            // checksums and copy-memory are wrapped to respect EEPROM boundaries, and the
            // verify-read and verify-write commands are wrapped to retry on checksum exceptions.
            var commands = new List<object>
            {
                identifyCommand,
                transactionalWiredDeviceConnection,
                new EepromBoundaryAwareRead(new CommonReadCommand(slaveCommandFormattingStrategyV1, executeStructureProvider)),
                new EepromBoundaryAwareWrite(new CommonWriteCommand(slaveCommandFormattingStrategyV1, executeStructureProvider)),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataAccess, realTimeDataActiveFlag).LimitBufferSizeDueToConnection(transactionalWiredDeviceConnection),
                new CommonFirmwareVersionCommandV1(Capability.SendFirmwareVersion),
                new CommonRebootCommand(),
                new EepromBoundaryAwareChecksum(new CommonCalculateChecksumCommandV1(slaveCommandFormattingStrategyV1)),
                new CommonDspRunningStatusToggle(commandCode: 6 /*0x6*/),
                new CommonCallSubprogramCommand(slaveCommandFormattingStrategyV1, 7),
                new CommonMutedStatusToggle(8),
                new TogglePCFittingSessionStatusCommand(commandCode: 9),
                new ToggleSineGeneratorCommand(commandCode: 11 /*0xB*/),
                new CommonLegacyRefreshMemoryCommand(10 /*0xA*/),
                new PlayIndicatorCommandV1(false),
                sendStatusCommand,
                commonFirmwareConfigurationCommand,
                realTimeDataAccess,
                realTimeDataActiveFlag,
                isBusyStatusBufferFlag,
                new CommonRawStartToneSequenceCommand(),
                new CommonStopToneSequenceCommand(commandCode: 67),
                new StartFeedbackCancellerCommand(startFeedbackCancellerCommandCode: 0x18),
                new ClearFeedbackCancellerResultsCommand(clearEepromCommand: 0x17),
                new AbortFeedbackCancellerCommand(abortInitializationCommandCode: 0x42),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand()),
                new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand()),
                new CommonSelfDiagnosticCommands(firmwareReportsCompletionOfCommand: false, performDiagnosticsDuration: null, recordDiagnosticBaselineDuration: null, selfDiagInitCommandCode: 0x14, selfDiagTestCommandCode: 0x15),
                new HeaderChecksumInvalidStatusBufferFlag(bit: 0x10),
                new HasWriteErrorOccurredStatusBufferFlag(bit: 0x40),
                new DataChecksumInvalidStatusBufferFlag(bit: 0x20),
                new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(slaveCommandFormattingStrategyV1)),
                new EepromBoundaryAwareCopyMemoryCommand(
                    new CopyMemoryCommand(
                        new CopyMemoryStructureFormattingStrategyV1(copyMemoryStructureWordSize: 3, addressSizeInBits: AddressSizeInBits),
                        new CopyMemoryExecutionStrategy(fwConfigWorkspaceSizer)),
                    AddressSizeInBits),
                writeStrategiesCollection,
                new GapEliminatingReadStrategy(),
            };

            // Resolves commands and shared dependencies as one set; getSsiCapabilitiesCommand is
            // resolved here, before it is asked for capabilities below.
            DependencyResolver.Resolve(commands.Concat(orderedProtocolDependencies).ToList(), null, null, null, _logger);

            // Capabilities are fetched from the device once, here, and decide which of the
            // commands the collection exposes.
            var capabilityConstrainedCommandCollection = new CapabilityConstrainedCommandCollection(
                getSsiCapabilitiesCommand.GetCapabilities(),
                _logger,
                commands.ToArray());

            DisableRadioIfAvailable(capabilityConstrainedCommandCollection);

            return capabilityConstrainedCommandCollection;
        }

        protected override void Dispose(bool disposing)
        {
            // A second call returns at once, so the queue is disposed no more than once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // The queue is null when CreateCommandSet never ran, hence the null-conditional call.
            _deviceQueue?.Dispose();
        }
    }
}
