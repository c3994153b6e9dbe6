/*
 * Builds the set of commands a wired SSI protocol variant uses to talk to one device, and selects
 * the variants from the application ID given to the constructor. The constructor only stores and
 * checks its inputs. CreateCommandSet then validates the ID, starts a communication queue and
 * wraps the connection in a proxy and a transactional layer. It builds the commands and chooses
 * some of them, plus a few capability bit mappings, by application ID. It wires them all with
 * DependencyResolver and returns them filtered by the capabilities the device reports through a
 * chain of capability commands. The capability dictionaries are changed during CreateCommandSet,
 * and the queue it starts is what Dispose stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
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

namespace PRINOZO.FCP.Protocols.SSI.Faraday.Wired
{
    public class FaradaySsiProtocol : SsiProtocol
    {
        /// <summary>
        /// RealTimeDataBufferSize is handed to the real-time data access as its own buffer size.
        /// SsiBufferSize is the protocol buffer length used by that access, by the
        /// real-time-dependent buffer length and by the IMU readings command.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        public static readonly int SsiBufferSize = 524;

        /// <summary>
        /// Handed to the constructor and shared with the proxy connection, the queue, the
        /// auto-execute attempt, the dependency resolver and the returned command collection.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;
        /// <summary>
        /// When not null, it replaces the whole default set of write strategies built in
        /// CreateCommandSet.
        /// </summary>
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
        /// <summary>
        /// Null until CreateCommandSet runs; Dispose uses the null-conditional call for that case.
        /// </summary>
        private ICommunicationQueue _deviceQueue;

        /// <summary>
        /// Checked as non-negative in the constructor. It picks the memory bank properties and
        /// which command variants and extra capability bits CreateCommandSet adds.
        /// </summary>
        private readonly int _applicationId;

        /// <summary>
        /// Makes Dispose run its work at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The eight application IDs for which IsProtocolApplicableToApplicationId returns true.
        /// </summary>
        private static readonly int[] SupportedAppIds =
        {
            48,
            50,
            52,
            54,
            56,
            58,
            128,
            130
        };

        /// <summary>
        /// The memories handed to the set-parameters formatting strategy in CreateCommandSet.
        /// </summary>
        private readonly IEnumerable<MemoryIdentifier> _supportedMemoriesBySetParametersCommand = new[]
        {
            MemoryIdentifier.Eeprom,
            MemoryIdentifier.BluetoothEeprom,
            MemoryIdentifier.BluetoothRam,
            MemoryIdentifier.Xram,
            MemoryIdentifier.Yram,
            MemoryIdentifier.Pram,
            MemoryIdentifier.DspCm3Ram,
            MemoryIdentifier.NfmiEeprom
        };

        /// <summary>
        /// Maps one bit of the device's capability word to a Capability. Bit 0x400 is missing here
        /// on purpose: CreateCommandSet adds it as ToggleSine or StartTone depending on the
        /// application ID. The same instance is passed to the base capabilities command.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(32)
        {
                { 0x0000000000000001, Capability.NoOp },
                { 0x0000000000000002, Capability.Read },
                { 0x0000000000000004, Capability.Write },
                { 0x0000000000000008, Capability.Reset },
                { 0x0000000000000010, Capability.BlockChecksum },
                { 0x0000000000000020, Capability.DspEnable },
                { 0x0000000000000040, Capability.CallSubprogram },
                { 0x0000000000000080, Capability.EnableOutput },
                { 0x0000000000000100, Capability.EnableFittingSession },
                { 0x0000000000000200, Capability.RefreshMemory },
                { 0x0000000000000800, Capability.PlayIndicator },
                { 0x0000000000001000, Capability.CopyMemory },
                { 0x0000000000002000, Capability.RwBlock },
                { 0x0000000000004000, Capability.RealTimeData },
                { 0x0000000000008000, Capability.SetParameters },
                { 0x0000000000010000, Capability.SetUI },
                { 0x0000000000020000, Capability.GetReceiverId },
                { 0x0000000000040000, Capability.SelfDiagnostics },
                { 0x0000000000080000, Capability.StartReceiverId },
                { 0x0000000000200000, Capability.ReadWriteChecksum },
                { 0x0000000000800000, Capability.UpdateTone },
                { 0x0000000001000000, Capability.RwBlock2 },
                { 0x0000000002000000, Capability.RwBlock3 },
                { 0x0000000004000000, Capability.RwBlock4 },
                { 0x0000000008000000, Capability.NfmiTest },
                { 0x0000000010000000, Capability.ImuCommand },
                { 0x0000000020000000, Capability.ToggleBluetoothPairingMode },

                { 0x0000000200000000, Capability.WirelessRefresh },
                { 0x0000000400000000, Capability.SparseWrite },

                { 0x0000001000000000, Capability.StartIPhoneHighSpeedMode },
                { 0x0000002000000000, Capability.Reinitialize },
                { 0x0000004000000000, Capability.SendFirmwareVersion },
                { 0x0000008000000000, Capability.RadioCommands }
        };

        /// <summary>
        /// Radio capability bits for the radio-inclusive capabilities command. For application IDs
        /// outside the six-ID set in CreateCommandSet, two oscillator-logging bits (0x8 and 0x10)
        /// are added to it.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToRadioCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 0x0000000000000001, Capability.RFReadRegisters },
            { 0x0000000000000002, Capability.RFWriteRegisters },
            { 0x0000000000000020, Capability.RFEnable }
        };

        /// <summary>
        /// NFMI capability bits, read by the NFMI-inclusive capabilities command that wraps the
        /// radio one.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToNfmiCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 0x0000000000000002, Capability.NfmiStartCarrierDetectionTest },
            { 0x0000000000000004, Capability.NfmiGetCarrierDetectionTestResults },
            { 0x0000000000000008, Capability.NfmiSetTestParameters },
            { 0x0000000000000010, Capability.NfmiStartBerTest },
            { 0x0000000000000020, Capability.NfmiStopBerTest },
            { 0x0000000000000040, Capability.NfmiGetBerTestResults },
            { 0x0000000000000080, Capability.NfmiGetRadioInfo },
            { 0x0000000000000100, Capability.NfmiStartRssiValuesCommand },
            { 0x0000000000000200, Capability.NfmiGetRssiResults },
            { 0x0000000000000400, Capability.NfmiEnableWireless },
            { 0x0000000000000800, Capability.NfmiStartAudioQualityTest },
            { 0x0000000000001000, Capability.NfmiGetAudioQualityTestResults },
            { 0x0000000000002000, Capability.NfmiGetStatus },
            { 0x0000000000004000, Capability.NfmiStartAudioStreamTest },
            { 0x0000000000008000, Capability.NfmiStopAudioStreamTest }
        };

        /// <summary>
        /// IMU capability bits, read by the outermost capabilities command in the chain.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToImuCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 0x0000000000000001, Capability.ImuParameterConfigurationSupport },
            { 0x0000000000000002, Capability.ImuGetReadingsSupport },
        };

        /// <summary>
        /// Logger and connection must not be null, and the application ID must not be negative; the
        /// helper calls enforce this before any field is used. The write strategy override may be
        /// null, in which case the default collection is built.
        /// </summary>
        public FaradaySsiProtocol(IWiredDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _logger = logger.ThrowIfNull("logger");
            _connection = connection.ThrowIfNull("connection");
            _applicationId = applicationId.ThrowIfNegative("applicationId");

            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        /// <summary>
        /// Checks only the static list and ignores _applicationId, so it can be asked about any ID
        /// before an instance is set up for it.
        /// </summary>
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return SupportedAppIds.Contains(applicationId);
        }

        /// <summary>
        /// Looked up again from the application ID on every get. CreateCommandSet reads it once and
        /// hands the result to SuppliedMemoryBankPropertyProvider.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties
        {
            get { return SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId); }
        }

        /// <summary>
        /// Validation comes first, so an unsupported ID fails before the queue is started. The
        /// status buffer, control structure command and formatting strategy are shared by several
        /// commands, so each must be created once and passed along. Only the objects in commands
        /// end up in the returned collection; the basic collection is only used for dependency
        /// resolution. The capability dictionaries are changed with Add, which throws
        /// ArgumentException on an existing key, so the method can succeed only once per instance.
        /// </summary>
        protected override DependencyResolvingContainer CreateCommandSet()
        {
            ValidateApplicationId(_applicationId);

            // The proxy wraps the raw connection and is also exposed through
            // ProxyDeviceConnectionProvider. The transactional connection sends the proxy's
            // traffic through the queue.
            var proxyConnection = new WiredProxyDeviceConnection(_connection, _logger);
            // The queue is named after the connection's side and started before use. It is kept in
            // a field so Dispose can stop it.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();
            var wiredDeviceConnection = new TransactionalWiredDeviceConnection(proxyConnection, _deviceQueue);

            // The same transactional connection serves as both the sending and the receiving side
            // of the emulated exchange.
            var essentialSendReceive = new EmulateExchangeWithSendRecv(wiredDeviceConnection, wiredDeviceConnection);
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(wiredDeviceConnection, null); // Only used for the CAPI communication protocol

            var statusBuffer = new StatusBuffer(new byte[] { 0, 1 });
            // The refresh command shares statusBuffer with the auto-execute attempt and the
            // real-time wrappers, so they all work on one buffer instance.
            var refreshStatusCommand = new RefreshStatusBySendStatusCommand(7, essentialSendReceive, statusBuffer);

            var commonAutoExecuteEnabledStatusToggle = new CommonAutoExecuteEnabledStatusToggle(64, 65);

            // The result feeds the control structure command execution, so every control structure
            // command goes through this auto-execute attempt.
            var attemptEnableAutoExecute = TryEnableAutoExecute(essentialSendReceive, statusBuffer, commonAutoExecuteEnabledStatusToggle, refreshStatusCommand, _logger);

            var ssiChecksumSupportV2 = new SsiChecksumSupportV2();
            // csCommand is shared by the start and stop real-time commands and by the real-time
            // data access.
            var csCommand = new ControlStructureCommandExecutionV2(attemptEnableAutoExecute, 12, 10);
            var startRealTimeDataCommand = new StartRealTimeDataCollectionCommand(csCommand, 15);
            var stopRealTimeDataCommand = new StopRealTimeDataCollectionCommand(csCommand, 16);
            var firmwareConfigurationCommand = new CommonFirmwareConfigurationCommandV2();

            // Start and stop are wrapped by the same refresh command, and the access gets
            // SsiBufferSize as its protocol length and RealTimeDataBufferSize as its own.
            var realTimeDataCaptureAccess = RealTimeDataAccess.CreateControlStructureAccess(
                csCommand,
                refreshStatusCommand.WrapActionWithRefresh(startRealTimeDataCommand.StartRealTimeDataCollection),
                refreshStatusCommand.WrapActionWithRefresh(stopRealTimeDataCommand.StopRealTimeDataCollection),
                new ConstantProtocolBufferLength(SsiBufferSize),
                RealTimeDataBufferSize);
            // This single flag instance is both registered as a command and read by the
            // real-time-dependent buffer length.
            var realTimeDataActive = new RealTimeDataActiveStatusBufferFlag(0x0000000000000001);

            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
            // With no override, five strategies are offered. modifiedRangesWriteStrategy is used
            // both on its own and inside the gap-eliminating strategy.
            var writeStrategyCollection = _writeStrategiesCollectionOverride ??
                                           new SupportedWriteStrategiesCollection(new IWriteStrategy[]
                                           {
                                               modifiedRangesWriteStrategy,
                                               new SpecificLocationsWriteStrategy(false),
                                               new SmallestRangeWriteStrategy(),
                                               new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, 65),
                                               new CompactSpecificLocationsWriteStrategy(false)
                                           });

            var executionSubCommand = new ExecuteSubCommand();
            var slaveCommandFormattingStrategyV2 = new SlaveCommandFormattingStrategyV2();
            var commands = new List<object>
            {
                identifyCommand,
                wiredDeviceConnection,
                commonAutoExecuteEnabledStatusToggle,
                new ProxyDeviceConnectionProvider(proxyConnection),
                new CommonReadCommand(slaveCommandFormattingStrategyV2),
                new CommonWriteCommand(slaveCommandFormattingStrategyV2),
                refreshStatusCommand,
                firmwareConfigurationCommand,
                new CommonFirmwareVersionCommandV2(Capability.SendFirmwareVersion),
                new CommonReinitializeCommand(slaveCommandFormattingStrategyV2),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataCaptureAccess, realTimeDataActive).LimitBufferSizeDueToConnection(wiredDeviceConnection),
                realTimeDataCaptureAccess,
                new CommonRebootCommand(),
                realTimeDataActive,
                new HasWriteErrorOccurredStatusBufferFlag(0x0000000000000040),
                new ImageBootableStatusBufferFlag(0x0000000000000080),
                new CommonDspRunningStatusToggle(6),
                new IsBusyStatusBufferFlag(0x0000000000000200),
                new CommonMutedStatusToggle(8),
                new NewReceiverIdAvailableStatusBufferFlag(0x0000000000008000),
                new CommonCallSubprogramCommand(slaveCommandFormattingStrategyV2, commandCode: 7),
                new PlayIndicatorCommandV2(true),
                new GaltetoChipIdentificationCommand(),
                new GetReceiverIdCommand(),
                new GetReceiverTypeCommand(),
                new GetDigitalReceiverDataCommand(),
                new StartReceiverIdDetectionCommand(),
                new CommonGattRefreshCommand(),
                new SparseWriteCommand(slaveCommandFormattingStrategyV2),
                new AbortFeedbackCancellerCommand(66),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new CommonUserInterfaceEnabledStatusToggle(35),
                new CommonCalculateChecksumCommandV2(slaveCommandFormattingStrategyV2),
                new RadioEnabledStatusToggleV2(),
                new RadioEnabledRcOscillatorLoggingToggle(),
                new RadioGetRcOscillatorLogCommand(),
                new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3),
                new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3),
                new HeaderChecksumInvalidStatusBufferFlag(0x0000000000000010),
                new DataChecksumInvalidStatusBufferFlag(0x0000000000000020),
                new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(slaveCommandFormattingStrategyV2, _supportedMemoriesBySetParametersCommand)),
                writeStrategyCollection,
                new GapEliminatingReadStrategy(65),
                new CommonSwapEepromAndRamCommand(),
                new CommonStopToneSequenceCommand(67),
                new CommonRawStartToneSequenceCommand(),
                new ToggleBluetoothAccessoryPairingMode(),
                new CommonSelfDiagnosticCommands(firmwareReportsCompletionOfCommand: true, selfDiagInitCommandCode: 21, selfDiagTestCommandCode: 22)
            };

            // IDs 48 and 50 map bit 0x400 to ToggleSine and get the sine generator. Every other ID
            // maps it to StartTone and gets start and stop tone commands. This happens before
            // either capabilities command below is built from the dictionary.
            if (new HashSet<int> { 48, 50 }.Contains(_applicationId))
            {
                _bitFlagToCapabilityDictionary.Add(0x0000000000000400, Capability.ToggleSine);
                commands.AddRange(new List<object>
                {
                    new SineGeneratorCommandV2(expectStopSineResponse: false, startCommandCode: 11, stopCommandCode: 16)
                });
            }
            else
            {
                _bitFlagToCapabilityDictionary.Add(0x0000000000000400, Capability.StartTone);
                commands.AddRange(new List<object>
                {
                    new StartToneCommand(),
                    new StopToneCommand()
                });
            }

            // Assigned in both branches below, then wrapped by the NFMI and IMU capability
            // commands.
            GetRadioInclusiveCapabilitiesCommand getRadioInclusiveCapabilitiesCommand;

            // For example, ID 52 takes this branch (legacy refresh, explicit fitting session
            // types, V2 copy memory), while ID 58 or 130 takes the else branch. This branch reuses
            // the shared formatting strategy.
            if (new HashSet<int> { 48, 50, 52, 54, 56, 128 }.Contains(_applicationId))
            {
                getRadioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary), slaveCommandFormattingStrategyV2, _bitFlagToRadioCapabilityDictionary);
                commands.AddRange(new List<object>
                {
                    new CommonLegacyRefreshMemoryCommand(10),
                    new SetFittingSessionStatusCommand
                    (
                       new[] {FittingSessionType.None, FittingSessionType.PC, FittingSessionType.MobileBasic},
                       0x0000000000001000,
                       0x0000000000002000
                    ),
                    new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV2(), new CopyMemoryExecutionStrategyV2()),
                });
            }
            else
            {
                // These two radio bits are only mapped for IDs outside the six-ID set above.
                _bitFlagToRadioCapabilityDictionary.Add(0x0000000000000008, Capability.RFEnableOscillatorLogging);
                _bitFlagToRadioCapabilityDictionary.Add(0x0000000000000010, Capability.RFGetOscillatorLogs);

                // This branch gives the radio capabilities command its own
                // SlaveCommandFormattingStrategyV2 instance rather than the shared one.
                getRadioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary), new SlaveCommandFormattingStrategyV2(), _bitFlagToRadioCapabilityDictionary);

                // Besides different refresh, fitting session and copy memory variants, only this
                // branch adds UpdateToneLevelCommand.
                commands.AddRange(new List<object>
                    {
                        new RefreshMemoryCommand(commandCode: 10),
                        new SetFittingSessionStatusCommand(pcStatusBit: 0x0000000000001000, mobileStatusBit: 0x0000000000002000),
                        new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV3(), new CopyMemoryExecutionStrategyV2()),
                        new UpdateToneLevelCommand()
                    });
            }

            // Builds the capability chain: IMU wraps NFMI, which wraps radio, which wraps the base
            // SSI capabilities command. GetCapabilities is later called on the outermost one.
            var getNfmiInclusiveCapabilitiesCommand = new GetNfmiInclusiveCapabilitiesCommand(getRadioInclusiveCapabilitiesCommand, _bitFlagToNfmiCapabilityDictionary);
            var getImuInclusiveCapabilitiesCommand = new GetImuInclusiveCapabilitiesCommand(getNfmiInclusiveCapabilitiesCommand, _bitFlagToImuCapabilityDictionary);

            //Add basic commands
            var commandCollection = new List<object>
            {
                essentialSendReceive,
                statusBuffer,
                csCommand,
                getImuInclusiveCapabilitiesCommand,
                ssiChecksumSupportV2,
                slaveCommandFormattingStrategyV2,
                executionSubCommand,
                _logger
            };

            // The NFMI commands are added for every application ID.
            var extendedCommandCollection = new List<object>
            {
                new StartCarrierDetectionTestCommand(),
                new GetCarrierDetectionTestResultsCommand(),
                new SetTestParametersCommand(),
                new StartBitErrorRateTestCommand(),
                new StopBitErrorRateTestCommand(),
                new GetBitErrorRateTestResultsCommand(),
                new GetRadioInformationCommand(),
                new StartRssiCommand(),
                new GetRssiResultsCommand(),
                new EnableNfmiCommunicationCommand(),
                new StartAudioQualityTestCommand(),
                new GetAudioQualityTestResultsCommand(),
                new GetNfmiStatusCommand(),
                new StartAudioStreamTestCommand(),
                new StopAudioStreamTestCommand()
            };

            // Placed in commands, so they are resolved and also kept in the returned collection.
            commands.AddRange(extendedCommandCollection);

            // Added for every ID; the readings command is sized by SsiBufferSize.
            var imuCommandCollection = new List<object>
            {
                new SetupImuConfigurationParametersCommand(),
                new GetImuReadingsCommand(SsiBufferSize)
            };

            commands.AddRange(imuCommandCollection);

            // Resolves dependencies over commands and the basic collection together. The basic
            // objects can therefore be supplied to the commands without being part of the result.
            DependencyResolver.Resolve(commands.Concat(commandCollection), null, null, null, _logger);

            // Capabilities are read only after resolution, because the capability chain lives in
            // the basic collection. The returned collection holds only the commands array,
            // constrained by those capabilities.
            return new CapabilityConstrainedCommandCollection(getImuInclusiveCapabilitiesCommand.GetCapabilities(), _logger, commands.ToArray());
        }

        /// <summary>
        /// Runs at most once because of _disposed. It disposes the queue regardless of the
        /// disposing argument, and the queue is null if CreateCommandSet never ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _deviceQueue?.Dispose();
        }
    }
}
