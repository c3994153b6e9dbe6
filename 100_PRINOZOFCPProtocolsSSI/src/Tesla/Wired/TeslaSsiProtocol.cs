/*
 * Builds and holds the SSI command set for a wired device whose firmware is chosen by application
 * id. The constructor adjusts a per-instance bit-flag-to-capability table for application ids 82
 * and 83. CreateCommandSet then starts a communication queue, wires the shared objects and the
 * core commands together through DependencyResolver, and wraps only the core commands in a
 * collection limited to the capabilities returned by the radio-inclusive capabilities command. The
 * queue started there is the only resource Dispose releases, so Dispose has nothing to free until
 * CreateCommandSet has run.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using PRINOZO.FCP.Protocols.SSI.Tesla.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Tesla.Wired
{
    /// <summary>
    /// SSI protocol variant that picks command versions and capability tables from the application
    /// id given at construction.
    /// </summary>
    public class TeslaSsiProtocol : SsiProtocol
    {
        /// <summary>
        /// Command code handed to the status refresh command built in CreateCommandSet.
        /// </summary>
        public static readonly byte SendStatusCommandCode = 0x07;

        /// <summary>
        /// Size passed to RealTimeDataAccess for the real-time data buffer.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        /// <summary>
        /// Used both as the constant buffer length given to the real-time data access and as the
        /// base length of the real-time-data-dependent buffer length.
        /// </summary>
        public static readonly int SsiBufferSize = 523;

        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;
        /// <summary>
        /// When not null, this collection replaces the whole default write strategy collection
        /// rather than being merged with it.
        /// </summary>
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
        /// <summary>
        /// Each key is a single bit of a capability mask, e.g. 0b100 (bit 2) maps to Write and
        /// 0x2000000000 (bit 37) maps to Reinitialize. Bits 19, 20 and 23 have no entry. The table
        /// is an instance field, so the constructor's edits for ids 82 and 83 affect only this
        /// protocol object.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(27)
        {
            { 0b1u, Capability.NoOp },
            { 0b10u, Capability.Read },
            { 0b100u, Capability.Write },
            { 0b1000u, Capability.Reset },
            { 0b10000u, Capability.BlockChecksum },
            { 0b100000u, Capability.DspEnable },
            { 0b1000000u, Capability.CallSubprogram },
            { 0b10000000u, Capability.EnableOutput },
            { 0b100000000u, Capability.EnableFittingSession },
            { 0b1000000000u, Capability.RefreshMemory },
            { 0b10000000000u, Capability.ToggleSine },
            { 0b100000000000u, Capability.PlayIndicator },
            { 0b1000000000000u, Capability.CopyMemory },
            { 0b10000000000000u, Capability.RwBlock },
            { 0b100000000000000u, Capability.RealTimeData },
            { 0b1000000000000000u, Capability.SetParameters },
            { 0b10000000000000000u, Capability.SetUI },
            { 0b100000000000000000u, Capability.GetReceiverId },
            { 0b1000000000000000000u, Capability.StartToneSequence },
            { 0b1000000000000000000000u, Capability.ReadWriteChecksum },
            { 0b10000000000000000000000u, Capability.StopBetaCoefficientsAdaptation },
            { 0b1000000000000000000000000u, Capability.RwBlock2 },
            { 0b10000000000000000000000000u, Capability.RwBlock3 },
            { 0b100000000000000000000000000u, Capability.RwBlock4 },
            { 0x2000000000u, Capability.Reinitialize },
            { 0x4000000000u, Capability.SendFirmwareVersion },
            { 0x8000000000u, Capability.RadioCommands },
        };

        /// <summary>
        /// Bit-to-capability table for the radio capability mask: bits 0, 1, 2, 5, 7, 8 and 10 are
        /// mapped. It is passed to the radio-inclusive capabilities command.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToRadioCapabilityDictionary = new Dictionary<ulong, Capability>(7)
        {
            { 0b001u, Capability.RFReadRegisters },
            { 0b010u, Capability.RFWriteRegisters },
            { 0b100u, Capability.RFTrimAndTune },
            { 0b100000u, Capability.RFEnable },
            { 0b10000000u, Capability.RFContinuousWaveTimedExtended },
            { 0b100000000u, Capability.RFStopContinuousWaveTone },
            { 0b10000000000u, Capability.RFMfgTest },
        };

        /// <summary>
        /// Null until CreateCommandSet runs; Dispose relies on the null-conditional call for that
        /// case.
        /// </summary>
        private ICommunicationQueue _deviceQueue;
        private readonly int _applicationId;
        private bool _disposed;

        public TeslaSsiProtocol(IWiredDeviceConnection connection, 
            int applicationId, 
            ICategorizedLogger logger,
            ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            // Only the logger is null-checked here; the connection is first used in
            // CreateCommandSet, where its Side is read.
            _logger = logger.ThrowIfNull(nameof(logger));
            _connection = connection;
            _applicationId = applicationId;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;

            // For ids 82 and 83, bit 10 means StartTone instead of ToggleSine, and bits 18
            // (StartToneSequence) and 22 (StopBetaCoefficientsAdaptation) are dropped from the
            // table. This matches the tone commands chosen for those ids in CreateCommandSet.
            if (_applicationId == 82 || _applicationId == 83)
            {
                _bitFlagToCapabilityDictionary[0b10000000000u] = Capability.StartTone;
                _bitFlagToCapabilityDictionary.Remove(0b1000000000000000000u);
                _bitFlagToCapabilityDictionary.Remove(0b10000000000000000000000u);
            }
        }

        /// <summary>
        /// Accepts exactly ids 70, 72, 74, 75, 78, 79, 80, 82 and 83; every other id returns false.
        /// </summary>
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            switch (applicationId)
            {
                case 70:
                case 72:
                case 74:
                case 75:
                case 78:
                case 79:
                case 80:
                case 82:
                case 83:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluated again on each access from the application id given to the constructor.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties => 
            SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Runs before the device queue is started, so validation happens before any queue
            // exists.
            ValidateApplicationId(_applicationId);

            var side = _connection.Side;
            // The queue is named after the connection side, started at once, and kept so Dispose
            // can release it.
            _deviceQueue = new CommunicationQueue($"{side}", _logger).Start();

            // This transactional connection, not the raw connection, is what the identify command,
            // the exchange emulation and the buffer length limit receive.
            var txConnection = new TransactionalWiredDeviceConnection(_connection, _deviceQueue);
            // The same transactional connection is passed as both constructor arguments.
            var fakeExchangeConnection = new EmulateExchangeWithSendRecv(txConnection, txConnection);
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(txConnection);
            // One status buffer instance is shared by the refresh command, the auto-execute
            // attempt and the injected dependencies.
            var statusBuffer = new StatusBuffer(new byte[] { 0b00000000, 0b00000001 });
            var refreshStatusCommand = new RefreshStatusBySendStatusCommand(SendStatusCommandCode, fakeExchangeConnection, statusBuffer);
            // Must follow the creation of the status buffer and the refresh command, which it
            // uses; its result decides how the control structure commands execute.
            var isAutoExecuteEnabled = TryEnableAutoExecute(fakeExchangeConnection, statusBuffer, new CommonAutoExecuteEnabledStatusToggle(1 << 6, 65), refreshStatusCommand, _logger);
            var checksumSupport = new SsiChecksumSupportV2();
            // The single control structure instance is shared by the start and stop real-time
            // commands, the real-time data access and the injected dependencies.
            var controlStructureData = new ControlStructureCommandExecutionV2(isAutoExecuteEnabled, 12, 10);
            var realTimeDataCollectionStart = new StartRealTimeDataCollectionCommand(controlStructureData, 15);
            var realTimeDataCollectionStop = new StopRealTimeDataCollectionCommand(controlStructureData, 16);
            var firmwareConfigurationCommand = new CommonFirmwareConfigurationCommandV2();

            // Start and stop are each wrapped so that a status refresh is tied to the real-time
            // collection action.
            var realTimeDataCue = RealTimeDataAccess.CreateControlStructureAccess(
                controlStructureData,
                refreshStatusCommand.WrapActionWithRefresh(realTimeDataCollectionStart.StartRealTimeDataCollection),
                refreshStatusCommand.WrapActionWithRefresh(realTimeDataCollectionStop.StopRealTimeDataCollection),
                new ConstantProtocolBufferLength(SsiBufferSize),
                RealTimeDataBufferSize
            );

            // The same flag instance goes into the real-time-dependent buffer length and into the
            // core command list.
            var realTimeDataActiveStatusFlag = new RealTimeDataActiveStatusBufferFlag(0b1);
            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
            // The default collection reuses the one ModifiedRangesWriteStrategy instance as the
            // base of the gap-eliminating strategy.
            var writeStrategiesCollection = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(
                modifiedRangesWriteStrategy,
                new SpecificLocationsWriteStrategy(false),
                new SmallestRangeWriteStrategy(),
                new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, 65)
            );
            var commandFormattingStrategy = new SlaveCommandFormattingStrategyV2();
            // Combines the V2 capabilities command, built over the possibly edited main table,
            // with the radio table. Its GetCapabilities result later constrains the final command
            // collection.
            var getRadioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(
                new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary),
                commandFormattingStrategy,
                _bitFlagToRadioCapabilityDictionary
            );

            // These objects are given to the dependency resolver only; they do not appear in the
            // returned command collection.
            var injectionCommands = new List<object>
            {
                fakeExchangeConnection,
                statusBuffer,
                controlStructureData,
                getRadioInclusiveCapabilitiesCommand,
                checksumSupport,
                _logger,
            };

            // Core commands are both resolved and exposed in the returned collection, filtered by
            // capability.
            var coreCommands = new List<object>
            {
                identifyCommand,
                txConnection,
                new CommonReadCommand(commandFormattingStrategy),
                new CommonWriteCommand(commandFormattingStrategy),
                refreshStatusCommand,
                firmwareConfigurationCommand,
                new CommonFirmwareVersionCommandV2(Capability.SendFirmwareVersion),
                new CommonReinitializeCommand(commandFormattingStrategy),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataCue, realTimeDataActiveStatusFlag).LimitBufferSizeDueToConnection(txConnection),
                realTimeDataCue,
                new CommonRebootCommand(),
                realTimeDataActiveStatusFlag,
                new HasWriteErrorOccurredStatusBufferFlag(1 << 6),
                new ImageBootableStatusBufferFlag(1 << 7),
                new CommonDspRunningStatusToggle(6),
                new IsBusyStatusBufferFlag(1 << 9),
                new CommonMutedStatusToggle(8),
                new SetFittingSessionStatusCommand(new[] { FittingSessionType.None, FittingSessionType.PC }, 1 << 12),
                new NewReceiverIdAvailableStatusBufferFlag(1 << 15),
                new CommonCallSubprogramCommand(commandFormattingStrategy, 7),

                _applicationId < 79
                    ? (IPlayIndicatorCommand)new PlayIndicatorCommandV1(false)
                    : new PlayIndicatorCommandV2(false),
                new GaltetoChipIdentificationCommand(),
                new GetReceiverIdCommand(),
                new CommonLegacyRefreshMemoryCommand(10),
                new AbortFeedbackCancellerCommand(66),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new CommonUserInterfaceEnabledStatusToggle(33),
                new CommonCalculateChecksumCommandV2(commandFormattingStrategy),
                new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3),
                new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3),
                new HeaderChecksumInvalidStatusBufferFlag(1 << 4),
                new DataChecksumInvalidStatusBufferFlag(1 << 5),
                new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV2(), new CopyMemoryExecutionStrategyV2(13)),
                new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(commandFormattingStrategy), int.MaxValue),
                writeStrategiesCollection,
                new GapEliminatingReadStrategy(65),
                new StopDirectionalityAdaptationCommand(),
                new CommonSwapEepromAndRamCommand(),
                new TeslaRadioChannelTrimAndTuneCommand(),
                new PlayContinuousWaveToneCommand(),
                new StopContinuousWaveToneCommand(),
                new TransmitModulationPatternCommand(),
                new RadioEnabledStatusToggleV2(),
                new TransmitWhitenedZerosCommand(),
                new RssiTestCommand(),
            };

            // Same id test as in the constructor, so the tone commands added here line up with the
            // capability table edits made there.
            if (_applicationId == 82 || _applicationId == 83)
            {
                coreCommands.Add(new StopToneCommand());
                coreCommands.Add(new StartToneCommand());
                
                coreCommands.Add(new StopIndicatorCommand());
            }
            else
            {
                coreCommands.Add(new CommonStopToneSequenceCommand(67));
                coreCommands.Add(new CommonRawStartToneSequenceCommand());
                coreCommands.Add(new SineGeneratorCommandV2(false, 11, 16));
            }

            // Resolves dependencies across both lists at once, so core commands can receive the
            // shared injection objects.
            DependencyResolver.Resolve(coreCommands.Concat(injectionCommands), logger: _logger);

            // Capabilities are read after resolution, when the capabilities command has its
            // dependencies; only the core commands are wrapped.
            var commands = new CapabilityConstrainedCommandCollection(getRadioInclusiveCapabilitiesCommand.GetCapabilities(),
                _logger, coreCommands.ToArray());
            // Runs on the finished collection before it is returned.
            DisableRadioIfAvailable(commands);
            
            return commands;
        }

        protected override void DisableRadioIfAvailable(DependencyResolvingContainer commands)
        {
            // Ids 72, 75 and 80 skip the base radio disabling; every other id goes through it.
            if (new[] { 72, 75, 80 }
                .Contains(_applicationId) == false)
            {
                base.DisableRadioIfAvailable(commands);
            }
        }

        /// <summary>
        /// Repeated calls return at once. The disposing argument is not checked, and the device
        /// queue is the only thing released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // The queue is still null if CreateCommandSet never ran.
            _deviceQueue?.Dispose();
        }
    }
}
