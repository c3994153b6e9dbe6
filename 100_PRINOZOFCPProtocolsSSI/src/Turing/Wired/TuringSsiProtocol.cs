/*
 * Builds the wired SSI command set for five application IDs (224, 226, 227, 240 and 242) and
 * reports which memory banks and capabilities apply to each. The constructor adjusts a
 * per-instance map from capability bits to Capability values for the chosen ID. CreateCommandSet
 * starts a communication queue over the wired connection and assembles commands, status flags,
 * read and write strategies and real-time data access around shared objects. It resolves their
 * dependencies, then wraps the commands in a collection limited to the capabilities the device
 * reports. Dispose stops the queue, which exists only after CreateCommandSet has run.
 */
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

namespace PRINOZO.FCP.Protocols.SSI.Turing.Wired
{
    public class TuringSsiProtocol : SsiProtocol
    {
        /// <summary>
        /// Frame size given to RealTimeDataAccess for real-time data, separate from the overall SSI
        /// buffer size below.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        /// <summary>
        /// Used both as the constant buffer length for real-time data access and as the starting
        /// size for the real-time-dependent buffer length command.
        /// </summary>
        public static readonly int SsiBufferSize = 524;
        private static readonly int[] PrimaryAppIds = {224, 227, 240};
        /// <summary>
        /// IDs in this group skip the radio-disable step in DisableRadioIfAvailable; the primary
        /// group does not.
        /// </summary>
        private static readonly int[] WiredOnlyAppIds = {226, 242};

        /// <summary>
        /// Union of both groups, 224, 227, 240, 226 and 242, checked by
        /// IsProtocolApplicableToApplicationId.
        /// </summary>
        private static readonly int[] SupportedAppIds = PrimaryAppIds.Concat(WiredOnlyAppIds).ToArray();

        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;
        /// <summary>
        /// Not readonly because it is created in CreateCommandSet; it stays null until then, which
        /// Dispose allows for.
        /// </summary>
        private ICommunicationQueue _deviceQueue;
        private readonly int _applicationId;

        /// <summary>
        /// Each key is one bit of the capability bitmask, for example 16384 (bit 14) maps to
        /// RealTimeData. It is an instance field because the constructor edits it for application
        /// 227. It is handed to SsiGetCapabilitiesCommandV2.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary =
            new Dictionary<ulong, Capability>(32)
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
                {65536ul, Capability.SetUI},
                {131072ul, Capability.GetReceiverId},
                {262144ul, Capability.StartToneSequence},
                {524288ul, Capability.StartReceiverId},
                {2097152ul, Capability.ReadWriteChecksum},
                {4194304ul, Capability.StopBetaCoefficientsAdaptation},
                {16777216ul,Capability.RwBlock2},
                {33554432ul,Capability.RwBlock3},
                {67108864ul,Capability.RwBlock4 },
                {8589934592ul, Capability.WirelessRefresh},
                {17179869184ul, Capability.SparseWrite},
                {34359738368ul,Capability.StartHighSpeedMode},
                {68719476736ul,Capability.StartIPhoneHighSpeedMode},
                {137438953472ul,Capability.Reinitialize},
                {274877906944ul, Capability.SendFirmwareVersion},
                {549755813888ul, Capability.RadioCommands}
            };

        /// <summary>
        /// Separate bit map for the radio part of the capabilities, used together with the main map
        /// by GetRadioInclusiveCapabilitiesCommand.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToRadioCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            {1ul, Capability.RFReadRegisters},
            {2ul, Capability.RFWriteRegisters},
            {32ul, Capability.RFEnable}
        };

        /// <summary>
        /// Memories passed to the SetParametersCommand formatting strategy.
        /// </summary>
        private readonly IEnumerable<MemoryIdentifier> _supportedMemoriesBySetParametersCommand =new[]
        {
            MemoryIdentifier.Eeprom,
            MemoryIdentifier.Xram,
            MemoryIdentifier.Yram
        };
        /// <summary>
        /// Makes Dispose act only once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// When non-null, it replaces the whole default write-strategy collection built in
        /// CreateCommandSet.
        /// </summary>
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;

        public TuringSsiProtocol(IWiredDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            // The connection is not null-checked here; it is first used in CreateCommandSet.
            _connection = connection;
            _applicationId = applicationId;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;

            if (_applicationId == 227) //XTreme uses a subset of the commands with some changes 
            {
                // Bit 1024 now yields StartTone instead of ToggleSine. This matches the
                // StartToneCommand and StopToneCommand that CreateCommandSet adds for this ID.
                _bitFlagToCapabilityDictionary[1024ul] = Capability.StartTone;
                // Removes the StartToneSequence bit (262144) and the
                // StopBetaCoefficientsAdaptation bit (4194304) from this instance's map.
                _bitFlagToCapabilityDictionary.Remove(262144ul);
                _bitFlagToCapabilityDictionary.Remove(4194304ul);
            }
        }

        /// <summary>
        /// True for 224, 226 and 227, false for 240 and 242; passed to whichever play-indicator
        /// command version is chosen.
        /// </summary>
        private bool PlayIndicatorIncludeRepeatCount => _applicationId == 224 || _applicationId == 226 || _applicationId == 227;

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return SupportedAppIds.Contains(applicationId);
        }

        /// <summary>
        /// Recomputed from the application ID on every access, and also supplied to the command set
        /// through SuppliedMemoryBankPropertyProvider.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties
            => SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Runs before the queue is started, so no queue is created for a rejected ID.
            ValidateApplicationId(_applicationId);

            // The queue is named after the connection side and kept in a field so Dispose can stop
            // it. Calling this method twice replaces the field with a new queue.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();
            var deviceConnection = new TransactionalWiredDeviceConnection(_connection, _deviceQueue);

            var deviceConnectionEmulatedExchange = new EmulateExchangeWithSendRecv((IDeviceSendReceiveConnection)deviceConnection, deviceConnection);
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(deviceConnection);

            // One StatusBuffer instance is shared by the refresh-status command, the auto-execute
            // attempt and dependency resolution, so all of them see the same status.
            var refreshStatusFlag = new StatusBuffer(new byte[] { 0, 1 });
            var refreshStatusCommand = new RefreshStatusBySendStatusCommand(7, deviceConnectionEmulatedExchange, refreshStatusFlag);

            // The auto-execute result has to be known first, because it is passed into the
            // control-structure command built below.
            var isAutoExecuteEnabled = TryEnableAutoExecute(deviceConnectionEmulatedExchange, refreshStatusFlag, new CommonAutoExecuteEnabledStatusToggle(64, 65), refreshStatusCommand, _logger);

            var checksumSupport = new SsiChecksumSupportV2();

            // This single control-structure instance is shared by the start and stop real-time
            // commands and by real-time data access.
            var controlStructureCommand = new ControlStructureCommandExecutionV2(isAutoExecuteEnabled, 12, 10);
            var startRealTime = new StartRealTimeDataCollectionCommand(controlStructureCommand, 15);
            var stopRealTime = new StopRealTimeDataCollectionCommand(controlStructureCommand, 16);
            var firmwareConfigurationCommand = new CommonFirmwareConfigurationCommandV2();
            // Start and stop of real-time collection are wrapped so that each runs together with a
            // status refresh.
            var realTimeDataAccess =
                RealTimeDataAccess.CreateControlStructureAccess(
                    controlStructureCommand, 
                    refreshStatusCommand.WrapActionWithRefresh(startRealTime.StartRealTimeDataCollection),
                    refreshStatusCommand.WrapActionWithRefresh(stopRealTime.StopRealTimeDataCollection),new ConstantProtocolBufferLength(SsiBufferSize), RealTimeDataBufferSize);
            
            var realTimeDataActiveStatusBuffer = new RealTimeDataActiveStatusBufferFlag(1);

            // The same instance is the first strategy in the collection and also the inner
            // strategy of GapEliminatingWriteStrategy.
            var specificLocationsStrategy = new ModifiedRangesWriteStrategy();
            var writeStrategies = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(
                specificLocationsStrategy,
                new SpecificLocationsWriteStrategy(false),
                new SmallestRangeWriteStrategy(),
                new GapEliminatingWriteStrategy(specificLocationsStrategy, 65),
                new CompactSpecificLocationsWriteStrategy(false));

            var formattingStrategy = new SlaveCommandFormattingStrategyV2();
            // Built on this instance's bit map, so the adjustments made for application 227 apply
            // to the capabilities reported here.
            var getRadioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary), formattingStrategy, _bitFlagToRadioCapabilityDictionary);
            var setFittingSessionStatusCommand = new SetFittingSessionStatusCommand(new[]
            {
                FittingSessionType.None,
                FittingSessionType.PC,
                FittingSessionType.MobileBasic
            }, 4096, 8192);

            // These objects take part only in dependency resolution; they are not put into the
            // final capability-constrained collection.
            var extendedCommands = new List<object>
            {
                deviceConnectionEmulatedExchange, refreshStatusFlag,
                controlStructureCommand, getRadioInclusiveCapabilitiesCommand,
                checksumSupport, _logger
            };

            var commands = new List<object>
            {
                identifyCommand,
                setFittingSessionStatusCommand,
                deviceConnection,
                new CommonReadCommand(formattingStrategy),
                new CommonWriteCommand(formattingStrategy),
                refreshStatusCommand,
                firmwareConfigurationCommand,
                new CommonFirmwareVersionCommandV2(Capability.SendFirmwareVersion),
                new CommonReinitializeCommand(formattingStrategy),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataAccess,
                        realTimeDataActiveStatusBuffer).LimitBufferSizeDueToConnection(deviceConnection),
                realTimeDataAccess,
                new CommonRebootCommand(),
                realTimeDataActiveStatusBuffer,
                new HasWriteErrorOccurredStatusBufferFlag(64),
                new ImageBootableStatusBufferFlag(128),
                new CommonDspRunningStatusToggle(6),
                new IsBusyStatusBufferFlag(512),
                new CommonMutedStatusToggle(8),
                new NewReceiverIdAvailableStatusBufferFlag(32768),
                new CommonCallSubprogramCommand(formattingStrategy, 7),
            };

            // cc is the same list as commands, so every Add below extends commands.
            var cc = commands;

            // IDs below 240 (224, 226, 227) get version 1, while 240 and 242 get version 2. For
            // example, 227 gives PlayIndicatorCommandV1(true) and 240 gives
            // PlayIndicatorCommandV2(false).
            var playIndicatorCommand = _applicationId < 240 ? (IPlayIndicatorCommand) new PlayIndicatorCommandV1(PlayIndicatorIncludeRepeatCount) : new PlayIndicatorCommandV2(PlayIndicatorIncludeRepeatCount);
            cc.Add(playIndicatorCommand);
            cc.Add(new GaltetoChipIdentificationCommand());
            cc.Add(new GetReceiverIdCommand());
            cc.Add(new StartReceiverIdDetectionCommand());
            cc.Add(new CommonGattRefreshCommand());
            cc.Add(new SparseWriteCommand(formattingStrategy));
            cc.Add(new CommonLegacyRefreshMemoryCommand(10));
            cc.Add(new AbortFeedbackCancellerCommand(66));
            cc.Add(new SuppliedMemoryBankPropertyProvider(MemoryBankProperties));
            cc.Add(new CommonUserInterfaceEnabledStatusToggle(35));
            cc.Add(new CommonCalculateChecksumCommandV2(formattingStrategy));
            cc.Add(new RadioEnabledStatusToggleV2());
            cc.Add(new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3));
            cc.Add(new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3));
            cc.Add(new HeaderChecksumInvalidStatusBufferFlag(16));
            cc.Add(new DataChecksumInvalidStatusBufferFlag(32));
            cc.Add(new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV2(), new CopyMemoryExecutionStrategyV2(13)));
            cc.Add(new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(formattingStrategy, _supportedMemoriesBySetParametersCommand)));
            cc.Add(new StopDirectionalityAdaptationCommand());
            cc.Add(writeStrategies);
            cc.Add(new GapEliminatingReadStrategy(65));
            cc.Add(new CommonSwapEepromAndRamCommand());
            // Application 227 gets plain tone and indicator commands, in line with its StartTone
            // remap. Every other ID gets tone-sequence and sine-generator commands.
            if (_applicationId == 227)
            {
                cc.Add(new StopToneCommand());
                cc.Add(new StartToneCommand());
                cc.Add(new StopIndicatorCommand());
            }
            else
            {
                cc.Add(new CommonStopToneSequenceCommand(67));
                cc.Add(new CommonRawStartToneSequenceCommand());
                cc.Add(new SineGeneratorCommandV2(expectStopSineResponse: false, startCommandCode: 11, stopCommandCode: 16));
            }

            // Dependencies are resolved over the commands plus the extended objects, before
            // capabilities are queried.
            DependencyResolver.Resolve(cc.Concat(extendedCommands), null, null, null, _logger);


            // Capabilities are read only after resolution, so the capabilities command has its
            // dependencies. Only the cc commands are constrained and returned.
            var capabilityCommands = new CapabilityConstrainedCommandCollection(getRadioInclusiveCapabilitiesCommand.GetCapabilities(), _logger, cc.ToArray());
            // Runs on the finished collection before it is returned, which lets the override below
            // skip it for wired-only IDs.
            DisableRadioIfAvailable(capabilityCommands);
            return capabilityCommands;
        }

        protected override void DisableRadioIfAvailable(DependencyResolvingContainer commands)
        {
            // For 226 and 242 nothing happens; for 224, 227 and 240 the base behaviour runs.
            if (!WiredOnlyAppIds.Contains(_applicationId))
                base.DisableRadioIfAvailable(commands);
        }

        protected override void Dispose(bool disposing)
        {
            // A repeated call returns here without touching the queue again.
            if (_disposed) return;

            _disposed = true;
            // The null-conditional call covers the case where CreateCommandSet never ran and no
            // queue exists.
            _deviceQueue?.Dispose();
        }
    }
}
