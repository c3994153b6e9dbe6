/*
 * Builds the command set for a wireless SSI protocol over a BLE connection, for application ids
 * 225, 228 and 241. The constructor stores the connection and settings and adjusts the capability
 * bit map for id 228. CreateCommandSet starts a communication queue and wraps the connection in a
 * transactional connection. It then builds the command, status-flag and strategy objects, hands
 * them to DependencyResolver, and returns them in a CapabilityConstrainedCommandCollection keyed
 * by the capabilities the radio-inclusive capabilities command reports. Dispose shuts down the
 * queue that CreateCommandSet created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wireless;
using PRINOZO.FCP.Protocols.SSI.Wireless.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Turing.Wireless
{
    public class TuringWssiProtocol : SsiProtocol
    {
        /// <summary>
        /// IsProtocolApplicableToApplicationId accepts only these ids; CreateCommandSet branches on
        /// 228 and on the 240 threshold, so a new id must be checked against both.
        /// </summary>
        private static readonly int[] SupportedAppIds = { 225, 228, 241 };
        public static readonly int RealTimeDataBufferSize = 128;
        public static readonly int SsiBufferSize = 521;

        private readonly IBleDeviceConnection _connection;
        private readonly ICategorizedLogger _logger;
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
        private ICommunicationQueue _deviceQueue;
        private readonly int _applicationId;
        private bool _disposed;
        /// <summary>
        /// True for 225 and 228 and false for 241, so the play-indicator command for 241 is built
        /// without the repeat count.
        /// </summary>
        private bool PlayIndicatorIncludeRepeatCount { get { return _applicationId == 225 || _applicationId == 228; } }

        /// <summary>
        /// Maps single capability bits to Capability values for SsiGetCapabilitiesCommandV2. Bits
        /// 20, 21, 23 and 27 to 32 are not mapped. Bits 33 and up use 1ul because an int shift
        /// masks its count to five bits: 1 &lt;&lt; 33 would equal 1 &lt;&lt; 1 and collide with
        /// Read as a duplicate key. The capacity of 31 equals the number of entries.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(31)
        {
            {1, Capability.NoOp},
            {1 << 1, Capability.Read},
            {1 << 2, Capability.Write},
            {1 << 3, Capability.Reset},
            {1 << 4, Capability.BlockChecksum},
            {1 << 5, Capability.DspEnable},
            {1 << 6, Capability.CallSubprogram},
            {1 << 7, Capability.EnableOutput},
            {1 << 8, Capability.EnableFittingSession},
            {1 << 9, Capability.RefreshMemory},
            {1 << 10, Capability.ToggleSine},
            {1 << 11, Capability.PlayIndicator},
            {1 << 12, Capability.CopyMemory},
            {1 << 13, Capability.RwBlock},
            {1 << 14, Capability.RealTimeData},
            {1 << 15, Capability.SetParameters},
            {1 << 16, Capability.SetUI},
            {1 << 17, Capability.GetReceiverId},
            {1 << 18, Capability.StartToneSequence},
            {1 << 19, Capability.StartReceiverId},
            {1 << 22, Capability.StopBetaCoefficientsAdaptation},
            {1 << 24, Capability.RwBlock2},
            {1 << 25, Capability.RwBlock3},
            {1 << 26, Capability.RwBlock4},
            {1ul << 33, Capability.WirelessRefresh},
            {1ul << 34, Capability.SparseWrite},
            {1ul << 35, Capability.StartHighSpeedMode},
            {1ul << 36, Capability.StartIPhoneHighSpeedMode},
            {1ul << 37, Capability.Reinitialize},
            {1ul << 38, Capability.SendFirmwareVersion},
            {1ul << 39, Capability.RadioCommands}
        };

        /// <summary>
        /// Capability bits for radio commands, kept separate from the main map and passed to
        /// GetRadioInclusiveCapabilitiesCommand.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToRadioCapabilityDictionary = new Dictionary<ulong, Capability>()
        {
            {1<<0, Capability.RFReadRegisters},
            {1<<1, Capability.RFWriteRegisters},
            {1<<5, Capability.RFEnable},
        };

        /// <summary>
        /// Only the logger is null-checked. A null writeStrategiesCollectionOverride selects the
        /// default write strategies in CreateCommandSet.
        /// </summary>
        public TuringWssiProtocol(IBleDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _connection = connection;
            _applicationId = applicationId;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
            // Both dictionaries are instance fields, so this edit affects only this instance. For
            // 228, bit 10 reports StartTone instead of ToggleSine, and bits 18 and 22 are dropped,
            // so StartToneSequence and StopBetaCoefficientsAdaptation are never reported.
            if (_applicationId == 228)
            {
                _bitFlagToCapabilityDictionary[1<<10] = Capability.StartTone;
                _bitFlagToCapabilityDictionary.Remove(1 << 18);
                _bitFlagToCapabilityDictionary.Remove(1 << 22);
            }
        }

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return SupportedAppIds.Contains(applicationId);
        }

        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get { return SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId); } }

        /// <summary>
        /// Must run before Dispose has anything to release, because it creates _deviceQueue.
        /// </summary>
        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Validation runs first, so an unsupported id fails before the queue is started.
            ValidateApplicationId(_applicationId);

            var commandExecution = new WirelessControlStructureCommandExecution();
            // The queue is named after the connection side and started at once, because every
            // command sends through the transactional connection built on it.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();

            // Commands get this wrapper, not the raw BLE connection, so their traffic passes
            // through _deviceQueue.
            var connection = new TransactionalBluetoothDeviceConnection(_connection, _deviceQueue);
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(connection);

            // Without an identify command the set cannot be built, so construction stops here.
            if (identifyCommand == null) { throw new InvalidOperationException("Could not create IIdentifyCommand; something is terribly wrong."); }


            var wirelessStatus = new StatusBuffer(CommonWirelessStatus.DefaultWirelessStatus);

            var wirelessRefreshStatusCommand = new WirelessRefreshStatusCommand();
            var ssiChecksumSupport = new NoSsiChecksumSupport();
            var startRealTimeDataCollectionCommand = new StartRealTimeDataCollectionCommand(commandExecution, 15);
            var stopRealTimeDataCollectionCommand = new StopRealTimeDataCollectionCommand(commandExecution, 16);
            var readRealTimeDataCommand = new WirelessReadRealTimeDataCommand();
            // Real-time access is built from the start, stop and read delegates and sized with
            // RealTimeDataBufferSize (128). It is later passed as the real-time length source of
            // the protocol buffer length.
            var realTimeDataAccess = new RealTimeDataAccess(startRealTimeDataCollectionCommand.StartRealTimeDataCollection, stopRealTimeDataCollectionCommand.StopRealTimeDataCollection, readRealTimeDataCommand.ReadRealTimeData, RealTimeDataBufferSize);

            var realTimeDataActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(1);
            var greedyWriteStrategy = new ModifiedRangesWriteStrategy();
            // An override replaces the whole default collection. In the default, the one
            // greedyWriteStrategy instance is used on its own and also wrapped by
            // GapEliminatingWriteStrategy with 65.
            var supportedWriteStrategiesCollection = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(
                greedyWriteStrategy,
                new SpecificLocationsWriteStrategy(true),
                new SmallestRangeWriteStrategy(),
                new GapEliminatingWriteStrategy(greedyWriteStrategy, 65),
                new CompactSpecificLocationsWriteStrategy(true)
            );

            var wirelessCommandCreationStrategy = new WirelessSlaveCommandFormattingStrategy();
            // Combines the standard capability query, which uses the main bit map, with a radio
            // query that uses the radio bit map. Its result constrains the returned command
            // collection.
            var radioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(
                new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary),
                new WirelessRadioCommandFormattingStrategy(),
                _bitFlagToRadioCapabilityDictionary);

            var setFittingSessionStatusCommand = new SetFittingSessionStatusCommand(new[] { FittingSessionType.None, FittingSessionType.PC, FittingSessionType.MobileBasic }, 1 << 12, 1 << 13);

            // These objects go to the resolver only. Unlike commands, they are not placed in the
            // returned collection.
            var coreObjects = new List<Object>
            {
                wirelessStatus, commandExecution, radioInclusiveCapabilitiesCommand, ssiChecksumSupport, startRealTimeDataCollectionCommand,
                stopRealTimeDataCollectionCommand, readRealTimeDataCommand, _logger
            };

            var commands = new List<Object>
            {
                identifyCommand, setFittingSessionStatusCommand,
                connection,
                new CommonReadCommand(wirelessCommandCreationStrategy),
                new CommonWriteCommand(wirelessCommandCreationStrategy),
                wirelessRefreshStatusCommand,
                new GattFirmwareConfigurationCommand(),
                new GattFirmwareVersionCommand(),
                new WirelessReinitializeCommand(),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataAccess, realTimeDataActiveStatusBufferFlag).LimitBufferSizeDueToConnection(connection),
                realTimeDataAccess,
                new CommonRebootCommand(),
                realTimeDataActiveStatusBufferFlag,
                new HasWriteErrorOccurredStatusBufferFlag(1 << 6),
                new ImageBootableStatusBufferFlag(1 << 7),
                new CommonDspRunningStatusToggle(6),
                new WirelessBusyStatus(),
                new CommonMutedStatusToggle(8),
                new WirelessEchoCommandV2(),
                new NewReceiverIdAvailableStatusBufferFlag(1 << 15),
                new RadioEnabledStatusBufferFlag(1 << 3),
                new SubprogramRunningStatusBufferFlag(1 << 5),
                new WirelessCallSubprogramCommand(),
                new GaltetoChipIdentificationCommand(),
                new GetReceiverIdCommand(),
                new StartReceiverIdDetectionCommand(),
                new CommonGattRefreshCommand(),
                new SparseWriteCommand(wirelessCommandCreationStrategy),
                new LegacyRefreshMemoryOnBleDeviceCommand(null, 10),
                new AbortFeedbackCancellerCommand(14),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new CommonUserInterfaceEnabledStatusToggle(35),
                new CommonCalculateChecksumCommandV2(wirelessCommandCreationStrategy),
                new ReadDataWithNoVerificationCommand(),
                new WriteDataWithNoVerificationCommand(),
                new CopyMemoryCommand(
                    new CopyMemoryStructureFormattingStrategyV2(),
                    new WirelessCopyMemoryExecutionStrategy()
                ),
                new SetParametersCommand(
                    new GaltetoSetParametersCommandFormattingStrategy(new WirelessSetParametersSlaveCommandFormattingStrategy()),
                    int.MaxValue
                ),
                new StopDirectionalityAdaptationCommand(),
                supportedWriteStrategiesCollection,                
                new GapEliminatingReadStrategy(65),
                new ResetWirelessConnectionAsHighSpeedCommand(),
                new SetWirelessConnectionSpeedCommand(),
                new CommonSwapEepromAndRamCommand()
            };

            // The same status bits 1 << 2 and 1 << 4 mean tone and indicator playback for 228, but
            // sine generator and tone sequence for the other ids.
            if (_applicationId == 228)
            {
                commands.Add(new StopToneCommand());
                commands.Add(new StartToneCommand());
                commands.Add(new StopIndicatorCommand());
                commands.Add(new WirelessPlayIndicatorCommandV3(PlayIndicatorIncludeRepeatCount));
                commands.Add(new ToneGenerationActiveStatusBufferFlag(1 << 2));
                commands.Add(new IndicatorPlaybackActiveStatusBufferFlag(1 << 4));
            }
            else
            {
                commands.Add(new CommonStopToneSequenceCommand(13));
                commands.Add(new CommonRawStartToneSequenceCommand());
                commands.Add(new ToneSequencePlayingStatusBufferFlag(1 << 4));
                commands.Add(new SineGeneratorActiveStatusBufferFlag(1 << 2));
                commands.Add(new SSI.Wired.Commands.Implementations.SineGeneratorCommandV2(true, 11, 16));
                IPlayIndicatorCommand playIndicator;
                // Only 225 and 241 reach this branch: 225 gets V1 with the repeat count, and 241
                // gets V2 without it.
                if (_applicationId <= 240)
                {
                    playIndicator = new WirelessPlayIndicatorCommandV1(PlayIndicatorIncludeRepeatCount);
                }
                else
                {
                    playIndicator = new WirelessPlayIndicatorCommandV2(PlayIndicatorIncludeRepeatCount);
                }
                commands.Add(playIndicator);
            }
            // Commands and core objects are resolved together, and this happens before
            // GetCapabilities is called on radioInclusiveCapabilitiesCommand, which is one of the
            // resolved core objects.
            DependencyResolver.Resolve(commands.Concat(coreObjects), null, null, null, _logger);
            // Only the commands list is handed to the collection, together with the capability set
            // read at this point.
            return new CapabilityConstrainedCommandCollection(radioInclusiveCapabilitiesCommand.GetCapabilities(), _logger, commands.ToArray());
        }

        /// <summary>
        /// Repeat calls return early, so the queue is disposed at most once. The null-conditional
        /// call covers a protocol that was disposed before CreateCommandSet ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before disposing the queue, so a failing queue Dispose is not
            // retried on a later call.
            _disposed = true;

            ((IDisposable)_deviceQueue)?.Dispose();
        }
    }
}
