/*
 * Builds the wired SSI command set for devices with application ID 112 or 114. The constructor
 * only stores the connection, application ID, logger and an optional write-strategy override.
 * CreateCommandSet does the work: it starts a communication queue, wraps the connection so traffic
 * goes through that queue, reads the application ID from the device and tries to enable
 * auto-execute. It then builds the command, status-flag and strategy objects, wires them together
 * with DependencyResolver and filters them by the capability bits the device reports. Dispose
 * stops the queue that CreateCommandSet started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Commands.Implementations;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wired
{
    public class MorseSsiProtocol : SsiProtocol
    {
        /// <summary>
        /// Command code passed to RefreshStatusBySendStatusCommand, which keeps the shared status
        /// buffer up to date.
        /// </summary>
        public static readonly byte SendStatusCommandCode = 7;
        /// <summary>
        /// Size handed to RealTimeDataAccess for the real-time data area.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        /// <summary>
        /// Used twice: as the constant buffer length inside RealTimeDataAccess, and as the base
        /// size for RealTimeDataDependentProtocolBufferLength.
        /// </summary>
        public static readonly int SsiBufferSize = 524;
        /// <summary>
        /// Address width passed to the copy-memory structure formatter.
        /// </summary>
        private const int AddressSizeInBits = 17;

        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;

        /// <summary>
        /// When not null, this replaces the whole default write-strategy list built in
        /// CreateCommandSet rather than adding to it.
        /// </summary>
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;

        /// <summary>
        /// Each key is a single bit of a 64-bit capability mask. For example, bit 2 (value 4) maps
        /// to Write, and a mask of 6 covers Read and Write. Bits 19, 20 and 28 to 31 have no entry.
        /// The table is given to SsiGetCapabilitiesCommand.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>()
        {
            {1UL << 0, Capability.NoOp},
            {1UL << 1, Capability.Read},
            {1UL << 2, Capability.Write},
            {1UL << 3, Capability.Reset},
            {1UL << 4, Capability.BlockChecksum},
            {1UL << 5, Capability.DspEnable},
            {1UL << 6, Capability.CallSubprogram},
            {1UL << 7, Capability.EnableOutput},
            {1UL << 8, Capability.EnableFittingSession},
            {1UL << 9, Capability.RefreshMemory},
            {1UL << 10, Capability.ToggleSine},
            {1UL << 11, Capability.PlayIndicator},
            {1UL << 12, Capability.CopyMemory},
            {1UL << 13, Capability.RwBlock},
            {1UL << 14, Capability.RealTimeData},
            {1UL << 15, Capability.SetParameters},
            {1UL << 16, Capability.DataLog},
            {1UL << 17, Capability.SelfDiagnostics},
            {1UL << 18, Capability.StartToneSequence},
            {1UL << 21, Capability.ReadWriteChecksum},
            {1UL << 22, Capability.RealEarMeasurements},
            {1UL << 23, Capability.ReadWriteChecksum2},
            {1UL << 24, Capability.RwBlock2},
            {1UL << 25, Capability.RwBlock3},
            {1UL << 26, Capability.RwBlock4},
            {1UL << 27, Capability.SendFirmwareVersion},
            {1UL << 32, Capability.RFEnable},
            {1UL << 33, Capability.WirelessRefresh},
            {1UL << 34, Capability.SparseWrite},
        };

        /// <summary>
        /// Null until CreateCommandSet runs, which creates and starts it; Dispose releases it.
        /// </summary>
        private ICommunicationQueue _deviceQueue;

        public MorseSsiProtocol(
            IWiredDeviceConnection connection,
            int applicationId,
            ICategorizedLogger logger,
            SupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _connection = connection;
            _applicationId = applicationId;
            _logger = logger;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        /// <summary>
        /// Only IDs 112 and 114 are accepted; any other value returns false.
        /// </summary>
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return applicationId == 112
                || applicationId == 114;
        }

        private readonly int _applicationId;

        private bool _disposed;

        /// <summary>
        /// Recomputed on every access from the ID given to the constructor, not from the ID the
        /// device reports.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties =>
            SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Checks the constructor ID through the base class before any queue or device traffic
            // is set up.
            ValidateApplicationId(_applicationId);

            // The queue is named after the connection side, and Start returns the queue so it can
            // be assigned directly.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger)
                               .Start();

            // All later device traffic goes through this connection, so it runs through the queue
            // above.
            var transactionalConnection = new TransactionalWiredDeviceConnection(
                _connection,
                _deviceQueue);

            // The same transactional connection is given as both the send side and the receive
            // side.
            var transportSendReceiveCommands = new EmulateExchangeWithSendRecv(
                transactionalConnection,
                transactionalConnection);

            IIdentifyCommand identifyAppId = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(transactionalConnection, null);
            // This ID is read from the device, and it chooses the sine-generator and
            // fitting-session commands below. MemoryBankProperties still uses the constructor ID.
            int applicationId = identifyAppId.IdentifyApplicationId();

            // Starts as two bytes, 0 and 1. This one instance is shared by the status refresh, the
            // auto-execute attempt and the dependency list.
            var statusBuffer = new StatusBuffer(new byte[] { 0, 1 });
            var sendStatus = new RefreshStatusBySendStatusCommand(
                SendStatusCommandCode,
                transportSendReceiveCommands,
                statusBuffer);

            // The result decides how controlStructureAccess runs, so the attempt must finish
            // before that object is created. Codes 64 and 65 go to the auto-execute toggle.
            bool isAutoExecuteEnabled = TryEnableAutoExecute(
                transportSendReceiveCommands,
                statusBuffer,
                new CommonAutoExecuteEnabledStatusToggle(64,
                                                         65),
                sendStatus,
                _logger);

            var checksumSupportV1 = new SsiChecksumSupportV1();

            var controlStructureAccess = new ControlStructureCommandExecution(isAutoExecuteEnabled, (ushort)12, (byte)10);

            var startRealTimeDataCollectionCommand = new StartRealTimeDataCollectionCommand(controlStructureAccess,
                                                                                         commandCode: 0x0F);
            var stopRealTimeDataCollectionCommand = new StopRealTimeDataCollectionCommand(controlStructureAccess,
                                                                                         commandCode: 0x10);

            var getCapabilitiesCommand = new SsiGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);

            var firmwareConfigurationCommand = new CommonFirmwareConfigurationCommandV1();

            // Start and stop are wrapped by sendStatus so the status buffer is refreshed around
            // each call.
            var realTimeDataAccess = RealTimeDataAccess.CreateControlStructureAccess(
                controlStructureAccess,
                sendStatus.WrapActionWithRefresh(startRealTimeDataCollectionCommand.StartRealTimeDataCollection),
                sendStatus.WrapActionWithRefresh(stopRealTimeDataCollectionCommand.StopRealTimeDataCollection),
                new ConstantProtocolBufferLength(SsiBufferSize),
                RealTimeDataBufferSize);

            var realTimeDataActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(1UL);

            // Returns 1688 when the firmware configuration equals 7.1.0.0.0 or 7.1.0.1.0 after
            // parsing, and 1588 otherwise. For example, 7.1.0.1.0 gives 1688. Copy-memory
            // execution uses this value.
            Func<FirmwareConfigurationVersion, int> dynamicTargetScalingFactor =
                fwc =>
                {
                    string[] fwVersionsUsingOldScalingFactor = new[] {"7.1.0.0.0", "7.1.0.1.0"};
                    return fwVersionsUsingOldScalingFactor.Any(v => FirmwareConfigurationVersion.Parse(v).Equals(fwc))
                               ? 1688
                               : 1588;
                };

            // This one ModifiedRangesWriteStrategy instance is both the first entry of the default
            // collection and the inner strategy of the gap-eliminating strategy with 65.
            var smallestRangeWriteStrategy = new ModifiedRangesWriteStrategy();
            var writeStrategiesCollection = _writeStrategiesCollectionOverride
                ?? new SupportedWriteStrategiesCollection(
                    smallestRangeWriteStrategy,
                    new CompactSpecificLocationsWriteStrategy(alwaysSkipVerification: false),
                    new SpecificLocationsWriteStrategy(alwaysSkipVerification: false),
                    new SmallestRangeWriteStrategy(),
                    new GapEliminatingWriteStrategy(smallestRangeWriteStrategy, 65));

            ISineGeneratorActiveStatusToggle sineGeneratorActiveStatusToggle;
            ISetFittingSessionStatusCommand fittingSessionStatusCommand;

            // For ID 112 the device gets toggle-style commands with codes 11 and 9. Any other
            // reported ID gets the set-style sine command and a fitting-session command limited to
            // None and PC, with flag 4096.
            if (applicationId == 112)
            {
                sineGeneratorActiveStatusToggle =
                    new ToggleSineGeneratorCommand(11);

                fittingSessionStatusCommand =
                    new TogglePCFittingSessionStatusCommand(9);
            }
            else
            {
                sineGeneratorActiveStatusToggle =
                    new SineGeneratorCommand(11);

                fittingSessionStatusCommand = new SetFittingSessionStatusCommand(
                    new[] { FittingSessionType.None, FittingSessionType.PC },
                    4096UL);
            }

            var formattingStrategy = new SlaveCommandFormattingStrategyV1();

            // These objects take part in dependency resolution, but they are not passed to the
            // capability-constrained collection.
            var instantiatedObjects = new List<object>()
                                          {
                                              transportSendReceiveCommands,
                                              statusBuffer,
                                              controlStructureAccess,
                                              getCapabilitiesCommand,
                                              checksumSupportV1,
                                              _logger,
                                          };

            // The status-flag objects read single bits of the shared status buffer: 1, 1<<4, 1<<5,
            // 64, 128, 512 and 32768. Read and write with verification retry up to 3 times on
            // checksum exceptions. Read and write are also wrapped to respect EEPROM boundaries.
            var dependencies = new List<object>
                                   {
                                       identifyAppId,
                                       transactionalConnection,
                                       sineGeneratorActiveStatusToggle,
                                       fittingSessionStatusCommand,
                                       new EepromBoundaryAwareRead(new CommonReadCommand(formattingStrategy)),
                                       new EepromBoundaryAwareWrite(new CommonWriteCommand(formattingStrategy)),
                                       sendStatus,
                                       firmwareConfigurationCommand,
                                       new CommonFirmwareVersionCommandV1(),
                                       new RealTimeDataDependentProtocolBufferLength(
                                               SsiBufferSize,
                                               realTimeDataAccess,
                                               realTimeDataActiveStatusBufferFlag)
                                           .LimitBufferSizeDueToConnection(transactionalConnection),
                                       realTimeDataAccess,
                                       new CommonRebootCommand(),
                                       new CommonSelfDiagnosticCommands(false, null, null, 20, 21),
                                       realTimeDataActiveStatusBufferFlag,
                                       new MorseRadioEnabledStatusToggle(expectResponse: true),
                                       new HasWriteErrorOccurredStatusBufferFlag(64UL),
                                       new ImageBootableStatusBufferFlag(128UL),
                                       new CommonDspRunningStatusToggle(6),
                                       new IsBusyStatusBufferFlag(512UL),
                                       new CommonMutedStatusToggle(8),
                                       new DeviceInTestModeStatusBufferFlag(32768UL),
                                       new CommonCallSubprogramCommand(formattingStrategy, 7),
                                       new PlayIndicatorCommandV1(includeRepeatCount: false),
                                       new MorseChipIdentificationCommand(),
                                       new CommonRawStartToneSequenceCommand(),
                                       new CommonStopToneSequenceCommand(67),
                                       new CommonLegacyRefreshMemoryCommand(10),
                                       new CommonGattRefreshCommand(),
                                       new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                                       new BluetoothMemoryReadingChecksumCommand(
                                           new EepromBoundaryAwareChecksum(new CommonCalculateChecksumCommandV1(formattingStrategy))),
                                       new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3),
                                       new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3),
                                       new HeaderChecksumInvalidStatusBufferFlag(1UL << 4),
                                       new DataChecksumInvalidStatusBufferFlag(1UL << 5),
                                       new CopyMemoryCommand(
                                           new MorseCopyMemoryStructureFormattingStrategy(3, AddressSizeInBits), 
                                           new CopyMemoryExecutionStrategy(dynamicTargetScalingFactor, 0x0D)),
                                       new SetParametersCommand(
                                           new GaltetoSetParametersCommandFormattingStrategy(formattingStrategy),
                                           int.MaxValue),
                                       new SparseWriteCommand(formattingStrategy),
                                       writeStrategiesCollection,
                                       new GapEliminatingReadStrategy(65),
                                   };

            // Resolution runs after every object exists and before GetCapabilities. This way the
            // capabilities command is wired in when the device is queried.
            DependencyResolver.Resolve(dependencies.Concat(instantiatedObjects), null, null, null, _logger);

            // The device is asked for its capabilities once per CreateCommandSet call. The mask
            // decides which commands in the dependency list the returned collection makes
            // available.
            var commandsWithCapabilityConstraint =
                new CapabilityConstrainedCommandCollection(getCapabilitiesCommand.GetCapabilities(), _logger, dependencies.ToArray());

            // Runs on the filtered collection, so it only acts when the radio command passed the
            // capability check.
            DisableRadioIfAvailable(commandsWithCapabilityConstraint);

            return commandsWithCapabilityConstraint;
        }

        protected override void Dispose(bool disposing)
        {
            // A second call returns at once, so the queue is disposed only one time.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // The disposing flag is not checked. The queue is null-conditional because it exists
            // only after CreateCommandSet has run.
            _deviceQueue?.Dispose();
        }
    }
}
