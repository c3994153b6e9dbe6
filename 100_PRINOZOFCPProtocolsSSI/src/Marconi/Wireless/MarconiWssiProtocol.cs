/*
 * Builds the command set for a wireless SSI device reached over a BLE connection, for application
 * ids 208 to 211. CreateCommandSet checks the id, starts a communication queue, wraps the
 * connection so exchanges go through that queue, and turns on auto-execute. It then builds the
 * public commands and a list of internal helpers, and DependencyResolver wires them together. The
 * device's reported capabilities decide whether radio test commands are added, which needs a
 * second resolve pass, and they also constrain the returned collection. The queue started there is
 * the state that Dispose later releases.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wireless;
using PRINOZO.FCP.Protocols.SSI.Wireless.Commands;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless
{
    // ReSharper disable once InconsistentNaming
    public class MarconiWssiProtocol : SsiProtocol
    {
        /// <summary>
        /// Passed to RealTimeDataAccess.CreateControlStructureAccess as the real-time data size,
        /// alongside the constant SsiBufferSize length.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 92;

        /// <summary>
        /// Shared by the copy-memory structure formatter and its EEPROM-boundary wrapper, so both
        /// agree on address width; 17 bits span 2^17 = 131072 addresses.
        /// </summary>
        private const int     AddressSizeInBits = 17;
        /// <summary>
        /// Used both as the fixed length for real-time control access and as the base length for
        /// RealTimeDataDependentProtocolBufferLength.
        /// </summary>
        public static readonly int SsiBufferSize        = 523;

        /// <summary>
        /// Maps each single-bit flag of the device's capability response to a Capability. Keys are
        /// powers of two for bits 0 to 26 plus bit 38 (274877906944) and bit 39 (549755813888),
        /// which gives 29 entries, matching the initial capacity.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary =
            new Dictionary<ulong, Capability>(29)
            {
                {1ul, Capability.NoOp},
                {2ul, Capability.Read},
                {4ul, Capability.Write},
                {8ul, Capability.Reset},
                {16ul, Capability.BlockChecksum},
                {32ul, Capability.DspEnable},
                {64ul, Capability.CallSubprogram},
                {128ul, Capability.EnableOutput},
                {256ul, Capability.EnableFittingSession},
                {512ul, Capability.RefreshMemory},
                {1024ul, Capability.ToggleSine},
                {2048ul, Capability.PlayIndicator},
                {4096ul, Capability.CopyMemory},
                {8192ul, Capability.RwBlock},
                {16384ul, Capability.RealTimeData},
                {32768ul, Capability.SetParameters},
                {65536ul, Capability.DataLog},
                {131072ul, Capability.SelfDiagnostics},
                {262144ul, Capability.StartToneSequence},
                {524288ul, Capability.ClearFBC},
                {1048576ul, Capability.StartFBCInit},
                {2097152ul, Capability.ReadWriteChecksum},
                {4194304ul, Capability.RealEarMeasurements},
                {8388608ul, Capability.ReadWriteChecksum2},
                {16777216ul, Capability.RwBlock2},
                {33554432ul, Capability.RwBlock3},
                {67108864ul, Capability.RwBlock4},
                {274877906944ul, Capability.SendFirmwareVersion},
                {549755813888ul, Capability.RadioCommands},
            };

        /// <summary>
        /// Radio capability flags for GetRadioInclusiveCapabilitiesCommand. Bits 0 to 11 and bit 13
        /// are mapped and bit 12 (4096) has no entry, giving 13 entries. ToggleSine sits at 1024
        /// here as well as in the general map.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToWirelessCapabilityDictionary =
            new Dictionary<ulong, Capability>(13)
            {
                {1ul, Capability.RFReadRegisters},
                {2ul, Capability.RFWriteRegisters},
                {4ul, Capability.RFTrimAndTune},
                {8ul, Capability.RFTransmitBitErrorRate},
                {16ul, Capability.RFReceiveBitErrorRate},
                {32ul, Capability.RFStartEchoBitErrorRate},
                {64ul, Capability.RFStopBitErrorRate},
                {128ul, Capability.RFPlayContinuousWaveTone},
                {256ul, Capability.RFStopContinuousWaveTone},
                {512ul, Capability.RFContinuousWaveTimedExtended},
                {1024ul, Capability.ToggleSine},
                {2048ul, Capability.RFMfgTest},
                {8192ul, Capability.RFProtocolActive},
            };

        private readonly IBleDeviceConnection                        _connection;
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
        private readonly ICategorizedLogger     _logger;
        /// <summary>
        /// Selects the memory bank properties, is the value validated in CreateCommandSet, and
        /// chooses the wireless statistics definition (210 gives Definition2, any other id gives
        /// Definition1).
        /// </summary>
        private readonly int                                         _applicationId;
        /// <summary>
        /// Assigned only in CreateCommandSet and released in Dispose, so it stays null until a
        /// command set has been built.
        /// </summary>
        private          ICommunicationQueue                         _deviceQueue;
        /// <summary>
        /// Makes Dispose idempotent, so a second call does not dispose the queue again.
        /// </summary>
        private          bool                                        _disposed;

        /// <summary>
        /// Only stores its arguments and does no I/O; all device traffic starts in
        /// CreateCommandSet. A null override means the default write strategies are built there.
        /// </summary>
        public MarconiWssiProtocol(
            IBleDeviceConnection                        connection,
            int                                         applicationId,
            ICategorizedLogger     logger,
            ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _connection                          = connection;
            _applicationId                       = applicationId;
            _logger                              = logger;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            // Inclusive range: 208 and 211 return true, while 207 and 212 return false.
            return applicationId >= 208 && applicationId <= 211;
        }

        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties
        {
            // Looked up afresh on each get. CreateCommandSet reads it once to build
            // SuppliedMemoryBankPropertyProvider.
            get { return SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId); }
        }

        /// <summary>
        /// Turns on auto-execute on the device before the rest of the command set exists. The
        /// toggle gets its dependencies from the objects passed in, the call blocks until the async
        /// set completes, and the status is refreshed afterwards so the status buffer reflects the
        /// change.
        /// </summary>
        private static void EnableAutoExecute(IDeviceExchangeConnection   connection,
                                              IStatusBuffer               statusBuffer,
                                              IRefreshStatusCommand       refreshStatusCommand,
                                              ICategorizedLogger          logger)
        {
            var autoExecuteToggle = new MarconiWssiAutoExecuteEnabledStatusToggle();
            DependencyResolver.Resolve(
                new object[] {connection, autoExecuteToggle, statusBuffer, refreshStatusCommand, logger}, logger: logger);
            autoExecuteToggle.SetAutoExecuteEnabledAsync(true).AwaitSynchronously();
            refreshStatusCommand.RefreshStatus();
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Runs before the queue is started, so nothing is sent for an id that does not
            // validate.
            ValidateApplicationId(_applicationId);

            // Named after the connection side and started at once, because auto-execute and the
            // capability query further down already send traffic through it.
            _deviceQueue =
                    new CommunicationQueue(_connection.Side.ToString(), _logger, null).Start();

            // Every command below shares this connection, so their exchanges are serialized
            // through _deviceQueue.
            var transactionalConnection = new TransactionalBluetoothDeviceConnection(_connection, _deviceQueue);

            var commandProcessor = new MarconiSlaveCommandProcessor(transactionalConnection);
            var commandExecutor = new MarconiSlaveCommandExecutor(null);
            var getCapabilitiesCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(transactionalConnection);
            // Holds the default wireless status until the first refresh replaces it.
            IStatusBuffer status = new StatusBuffer(CommonWirelessStatus.DefaultWirelessStatus);
            var refreshStatusCommand = new WirelessRefreshStatusCommand();

            // This must run after the connection and status buffer exist. The same
            // refreshStatusCommand instance is later put in commandList and resolved again there.
            EnableAutoExecute(
                transactionalConnection, status, refreshStatusCommand, _logger);

            var echoCommand = new WirelessEchoCommandV1();

            var memoryUnlockCommand      = new CommonFirmwareConfigurationCommandV1();
            var blockReadWrite           = new MarconiWssiGeneralPurposeBufferAccess(transactionalConnection, 12);
            var startRtdc                = new StartRealTimeDataCollectionCommand(commandExecutor, 15);
            var stopRtdc                 = new StopRealTimeDataCollectionCommand(commandExecutor, 16);
            // Start and stop are wrapped with a refresh so the status buffer is re-read after each
            // one, keeping realTimeDataActiveStatusBufferFlag current.
            var realTime                 = RealTimeDataAccess.CreateControlStructureAccess(
                                                            blockReadWrite,
                                                            refreshStatusCommand.WrapActionWithRefresh(startRtdc.StartRealTimeDataCollection),
                                                            refreshStatusCommand.WrapActionWithRefresh(stopRtdc.StopRealTimeDataCollection),
                                                            new ConstantProtocolBufferLength(SsiBufferSize),
                                                            RealTimeDataBufferSize);
            // One instance, tested on status bit 1, is shared by the buffer-length rule and
            // commandList, so both read the same flag.
            var realTimeDataActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(1ul);
            // Picks the set-parameters structure address from the firmware configuration version.
            // 6.1.31.1.0 and 6.1.31.4.0 give 0x0698, and any other version gives 0x0634. Both
            // strings are parsed again on every call.
            Func<FirmwareConfigurationVersion, int> setParametersStructureAddressing = fwc => 
                new[] {"6.1.31.1.0", "6.1.31.4.0"}.Any(v => FirmwareConfigurationVersion.Parse(v).Equals(fwc))
                    ? 0x0698
                    : 0x0634;

            // The same instance is registered directly and also wrapped by
            // GapEliminatingWriteStrategy. Its gap of 65 matches GapEliminatingReadStrategy(65) at
            // the end of commandList.
            var modifiedRanges = new ModifiedRangesWriteStrategy();
            // A supplied override replaces this whole default set, not individual strategies.
            var supportedWriteStrategiesCollection = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(
                modifiedRanges,
                new SpecificLocationsWriteStrategy(false),
                new SmallestRangeWriteStrategy(),
                new GapEliminatingWriteStrategy(modifiedRanges, 65)
            );

            var slaveCommandFormattingStrategy       = new SlaveCommandFormattingStrategyV1();
            // Combines the general capability buffer command with radio capabilities decoded
            // through the wireless flag map. It sits in internalCommandsList, so it is resolved
            // but not exposed as a command.
            var getCapabilitiesCommandWrapper = new GetRadioInclusiveCapabilitiesCommand(
                new MarconiWssiGetCapabilitiesBufferCommand(_bitFlagToCapabilityDictionary),
                new WirelessRadioCommandFormattingStrategy(),
                _bitFlagToWirelessCapabilityDictionary);

            // These objects supply dependencies during resolution but are not passed to the
            // returned collection.
            var internalCommandsList = new List<object>
            {
                commandProcessor,
                commandExecutor,
                status,
                getCapabilitiesCommandWrapper,
                new NoSsiChecksumSupport(),
                _logger
            };
            // Only this list reaches CapabilityConstrainedCommandCollection, and its order is the
            // order the collection receives.
            var commandList = new List<object>
            {
                getCapabilitiesCommand,
                transactionalConnection,
                blockReadWrite,
                refreshStatusCommand,
                new EepromBoundaryAwareRead(new CommonReadCommand(slaveCommandFormattingStrategy, commandProcessor)),
                new EepromBoundaryAwareWrite(new CommonWriteCommand(slaveCommandFormattingStrategy, commandExecutor)),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTime, realTimeDataActiveStatusBufferFlag)
                        .LimitBufferSizeDueToConnection(transactionalConnection),
                new GetWirelessStatisticsViaParams(_applicationId ==210 ? 
                    WirelessStatisticsParameterDefinition2.Common : 
                    WirelessStatisticsParameterDefinition1.Common),
                echoCommand,
                new WirelessWriteWithReadCommand(),
                new WirelessRawReadCommand(),
                memoryUnlockCommand,
                new CommonFirmwareVersionCommandV1(Capability.SendFirmwareVersion),
                new CommonRebootCommand(),
                new EepromBoundaryAwareChecksum(
                    new CommonCalculateChecksumCommandV1(slaveCommandFormattingStrategy)),
                new CommonDspRunningStatusToggle(6),
                new CommonCallSubprogramCommand(slaveCommandFormattingStrategy, 7),
                new CommonMutedStatusToggle(8),
                new TogglePCFittingSessionStatusCommand(9),
                new ToggleSineGeneratorCommand(11),
                new CommonLegacyRefreshMemoryCommand(10),
                new PlayIndicatorCommandV1(false),
                new MarconiWssiRadioEnabledStatusToggle(),
                new IsBusyStatusBufferFlag(512ul),
                realTime,
                realTimeDataActiveStatusBufferFlag,
                new CommonRawStartToneSequenceCommand(),
                new CommonStopToneSequenceCommand(83),
                new StartFeedbackCancellerCommand(24),
                new ClearFeedbackCancellerResultsCommand(23),
                new AbortFeedbackCancellerCommand(82),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new RetryOnChecksumExceptionReadCommand(
                    new CommonReadAndVerifyDataCommand(),
                    3),
                new RetryOnChecksumExceptionWriteCommand(
                    new CommonWriteAndVerifyDataCommand(),
                    3),
                new CommonSelfDiagnosticCommands(
                    false,
                    null,
                    null,
                    20,
                    21),
                new HeaderChecksumInvalidStatusBufferFlag(16ul),
                new HasWriteErrorOccurredStatusBufferFlag(64ul),
                new DataChecksumInvalidStatusBufferFlag(32ul),
                new EepromBoundaryAwareCopyMemoryCommand(
                    new CopyMemoryCommand(
                        new CopyMemoryStructureFormattingStrategyV1(3, AddressSizeInBits),
                        new CopyMemoryExecutionStrategy(setParametersStructureAddressing, 13)),
                    AddressSizeInBits),
                new SetParametersCommand(
                    new GaltetoSetParametersCommandFormattingStrategy(
                        slaveCommandFormattingStrategy),
                    256),
                supportedWriteStrategiesCollection,
                new GapEliminatingReadStrategy(65),
            };

            // This first resolution must finish before GetCapabilities can reach the device
            // through its wired dependencies.
            DependencyResolver.Resolve(commandList.Concat(internalCommandsList), logger: _logger);
            var supportedCapabilities = getCapabilitiesCommandWrapper.GetCapabilities();

            // Radio test commands are added only when the device reports RadioCommands (bit 39 of
            // the general map).
            if (supportedCapabilities.Contains(Capability.RadioCommands))
            {
                commandList.Add(new PlayContinuousWaveToneCommand());
                commandList.Add(new StopContinuousWaveToneCommand());
                commandList.Add(new MarconiWssiRadioChannelTrimAndTuneCommand());
                commandList.Add(new MarconiWssiRadioStartTransmitBitErrorRateCommand());
                commandList.Add(new MarconiWssiRadioStartReceiveBitErrorRateCommand());
                commandList.Add(new MarconiWssiRadioStartEchoBitErrorRateCommand());
                commandList.Add(new MarconiWssiRadioStopEchoBitErrorRateCommand());

                // Resolving again gives the added radio commands their dependencies; objects
                // already in the list are passed through the resolver a second time.
                DependencyResolver.Resolve(
                    commandList.Concat(internalCommandsList),
                    logger: _logger);
            }
            
            // Commands are filtered against the capabilities read from the device, not against the
            // flag maps alone.
            return new CapabilityConstrainedCommandCollection(
                supportedCapabilities,
                _logger,
                commandList.ToArray());
        }

        /// <summary>
        /// Releases only the queue created in CreateCommandSet, whatever the value of disposing;
        /// the BLE connection is not disposed here. If no command set was built, the null check
        /// skips the queue.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed) return;
            _disposed = true;
            _deviceQueue?.Dispose();
        }
    }
}
