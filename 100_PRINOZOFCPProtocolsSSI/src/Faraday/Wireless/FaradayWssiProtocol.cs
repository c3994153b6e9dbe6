/*
 * Builds and wires the command set for a Bluetooth-connected device speaking a wireless SSI
 * variant, for a fixed set of application ids. CreateCommandSet starts a communication queue,
 * wraps the BLE connection in a proxy and a transactional connection, and builds a list of
 * command, status-flag and strategy objects. It adds variants that depend on the application id,
 * then lets DependencyResolver link everything, including helpers that are never exposed. The
 * result is limited to the capabilities read back through a chain of radio, NFMI and IMU
 * capability commands, each with its own bit-to-capability map. Dispose stops the queue started
 * during command-set creation.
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
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wireless;
using PRINOZO.FCP.Protocols.SSI.Wireless.Commands;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;

namespace PRINOZO.FCP.Protocols.SSI.Faraday.Wireless
{
    #pragma warning disable CS1591 // Missing XML docs
    /// <summary>
    /// Capability maps are instance fields and are changed during CreateCommandSet, so each
    /// protocol instance owns its own copies.
    /// </summary>
    public class FaradayWssiProtocol : SsiProtocol
    {
        private readonly ICategorizedLogger _logger;
        private readonly IBleDeviceConnection _connection;
        /// <summary>
        /// When not null, this replaces the whole default write-strategy collection built in
        /// CreateCommandSet rather than adding to it.
        /// </summary>
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;

        /// <summary>
        /// Null until CreateCommandSet runs; Dispose uses a null-conditional call for that reason.
        /// </summary>
        private ICommunicationQueue _deviceQueue;

        private readonly int _applicationId;
        /// <summary>
        /// Guards Dispose so the queue is disposed at most once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Passed to the set-parameters formatting strategy as the memories that the set-parameters
        /// command may target.
        /// </summary>
        private readonly IEnumerable<MemoryIdentifier> _supportedMemoriesBySetParametersCommand = new List<MemoryIdentifier>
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
        /// Keys are single bits of a 64-bit mask, some above bit 31 (0x8000000000 is bit 39), hence
        /// ulong; bits not listed map to no capability, and bit 0x400 is added later in
        /// CreateCommandSet with a meaning that depends on the application id.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(31)
        {
            { 0x1UL,           Capability.NoOp },
            { 0x2UL,           Capability.Read },
            { 0x4UL,           Capability.Write },
            { 0x8UL,           Capability.Reset },
            { 0x10UL,          Capability.BlockChecksum },
            { 0x20UL,          Capability.DspEnable },
            { 0x40UL,          Capability.CallSubprogram },
            { 0x80UL,          Capability.EnableOutput },
            { 0x100UL,         Capability.EnableFittingSession },
            { 0x200UL,         Capability.RefreshMemory },
            { 0x800UL,         Capability.PlayIndicator },
            { 0x1000UL,        Capability.CopyMemory },
            { 0x2000UL,        Capability.RwBlock },
            { 0x4000UL,        Capability.RealTimeData },
            { 0x8000UL,        Capability.SetParameters },
            { 0x10000UL,       Capability.SetUI },
            { 0x20000UL,       Capability.GetReceiverId },
            { 0x40000UL,       Capability.SelfDiagnostics },
            { 0x80000UL,       Capability.StartReceiverId },
            { 0x800000UL,      Capability.UpdateTone },
            { 0x1000000UL,     Capability.RwBlock2 },
            { 0x2000000UL,     Capability.RwBlock3 },
            { 0x4000000UL,     Capability.RwBlock4 },
            { 0x8000000UL,     Capability.NfmiTest },
            { 0x10000000UL,    Capability.ImuCommand },
            { 0x20000000UL,    Capability.ToggleBluetoothPairingMode },
            { 0x200000000UL,   Capability.WirelessRefresh },
            { 0x400000000UL,   Capability.SparseWrite },
            { 0x1000000000UL,  Capability.StartIPhoneHighSpeedMode },
            { 0x2000000000UL,  Capability.Reinitialize },
            { 0x4000000000UL,  Capability.SendFirmwareVersion },
            { 0x8000000000UL,  Capability.RadioCommands }
        };

        /// <summary>
        /// Bits 0x8 and 0x10 are added for application ids outside the legacy set in
        /// CreateCommandSet before this map is handed to the radio capability command.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToRadioCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 0x1UL,    Capability.RFReadRegisters },
            { 0x2UL,    Capability.RFWriteRegisters },
            { 0x20UL,   Capability.RFEnable }
        };

        /// <summary>
        /// Handed to GetNfmiInclusiveCapabilitiesCommand, which wraps the radio capability command.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToNfmiCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 0x2UL,    Capability.NfmiStartCarrierDetectionTest },
            { 0x4UL,    Capability.NfmiGetCarrierDetectionTestResults },
            { 0x8UL,    Capability.NfmiSetTestParameters },
            { 0x10UL,   Capability.NfmiStartBerTest },
            { 0x20UL,   Capability.NfmiStopBerTest },
            { 0x40UL,   Capability.NfmiGetBerTestResults },
            { 0x80UL,   Capability.NfmiGetRadioInfo },
            { 0x100UL,  Capability.NfmiStartRssiValuesCommand },
            { 0x200UL,  Capability.NfmiGetRssiResults },
            { 0x400UL,  Capability.NfmiEnableWireless },
            { 0x800UL,  Capability.NfmiStartAudioQualityTest },
            { 0x1000UL, Capability.NfmiGetAudioQualityTestResults },
            { 0x2000UL, Capability.NfmiGetStatus },
            { 0x4000UL, Capability.NfmiStartAudioStreamTest },
            { 0x8000UL, Capability.NfmiStopAudioStreamTest }
        };

        /// <summary>
        /// Handed to GetImuInclusiveCapabilitiesCommand, the outermost layer of the capability
        /// chain.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToImuCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 0x1UL, Capability.ImuParameterConfigurationSupport },
            { 0x2UL, Capability.ImuGetReadingsSupport }
        };

        /// <summary>
        /// Each guard's return value is assigned directly, so validation and storage happen in one
        /// step; the write-strategy override is optional and stored as given.
        /// </summary>
        public FaradayWssiProtocol(IBleDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null) 
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _connection = connection.ThrowIfNull(nameof(connection));
            // The id is checked again by ValidateApplicationId when the command set is created,
            // and it selects memory bank properties and command variants.
            _applicationId = applicationId.ThrowIfNegative(nameof(applicationId));
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        /// <summary>
        /// IsProtocolApplicableToApplicationId answers from this list only; CreateCommandSet splits
        /// these same ids into subsets to choose command variants.
        /// </summary>
        private static readonly int[] SupportedAppIds = { 0x0031, 0x0033, 0x0035, 0x0037, 0x0039, 0x003B, 0x0081, 0x0083 }; // Supported software application IDs
        /// <summary>
        /// Buffer size handed to RealTimeDataAccess for real-time data reads.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        /// <summary>
        /// Used as the base protocol buffer length and as the buffer size for IMU readings.
        /// </summary>
        public static readonly int SsiBufferSize = 521;
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
            => SupportedAppIds.Contains(applicationId);

        /// <summary>
        /// Looked up again on every access from the stored application id; CreateCommandSet reads
        /// it once and wraps the result in a property provider.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties
            => SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Runs before the queue is started, so a rejected id throws before any queue exists
            // that Dispose would have to stop.
            ValidateApplicationId(_applicationId);
            
            // Setting Base Headers
            var baseHeader = new WirelessControlStructureCommandExecution();
            // The proxy is shared: it backs the transactional connection and is also exposed
            // through ProxyDeviceConnectionProvider.
            var proxy = new BluetoothProxyDeviceConnection(_connection, _logger);
            // The started queue is kept in a field so Dispose can stop it; calling
            // CreateCommandSet again would overwrite the field.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(),_logger).Start();
            // Commands that talk to the device go through this connection, which routes their
            // transactions via the shared queue.
            var transactional = new TransactionalBluetoothDeviceConnection(proxy, _deviceQueue);

            // Creating Identify Command
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(transactional);
            // The factory may return null, and every later step depends on the identify command,
            // so creation stops here.
            if (identifyCommand == null)
                throw new InvalidOperationException("Could not create IIdentifyCommand; something is terribly wrong.");
            
            // Buffers
            var statusBuffer = new StatusBuffer(CommonWirelessStatus.DefaultWirelessStatus);
            
            // Commands
            var refreshStatusCommand = new WirelessRefreshStatusCommand();
            // Only placed in the resolve-only list, so it can satisfy dependencies but is never
            // exposed as a command.
            var noChecksum = new NoSsiChecksumSupport();
            // Both start and stop commands share baseHeader; the numeric argument is passed
            // through as given.
            var startRealTimeDataCollectionCommand = new StartRealTimeDataCollectionCommand(baseHeader,
                15);
            var stopRealTimeDataCollectionCommand = new StopRealTimeDataCollectionCommand(baseHeader,
                16);
            var readRealTimeDataCollectionCommand = new WirelessReadRealTimeDataCommand();
            
            // Takes method groups bound to the three commands, so real-time access calls those
            // instances indirectly; the same object also feeds the buffer-length calculation
            // below.
            var realTimeDataAccess = new RealTimeDataAccess(
                startRealTimeDataCollectionCommand.StartRealTimeDataCollection,
                stopRealTimeDataCollectionCommand.StopRealTimeDataCollection,
                readRealTimeDataCollectionCommand.ReadRealTimeData,
                RealTimeDataBufferSize);
            
            // Shared between the command list and RealTimeDataDependentProtocolBufferLength, so
            // the buffer length can follow the real-time-data status bit.
            var realTimeDataActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(0x00000001);
            
            // Write Strategies
            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();

            // modifiedRangesWriteStrategy appears twice in the default set, once directly and once
            // wrapped by the gap-eliminating strategy, so both use one instance.
            var supportedWriteStrategiesCollection = _writeStrategiesCollectionOverride ??
                                                     new SupportedWriteStrategiesCollection(
                                                         modifiedRangesWriteStrategy,
                                                         new SpecificLocationsWriteStrategy(true),
                                                         new SmallestRangeWriteStrategy(),
                                                         new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy,
                                                             65),
                                                         new CompactSpecificLocationsWriteStrategy(true));

            // Adding more commands
            var executeSubCommand = new ExecuteSubCommand();
            // One instance serves read, write, sparse write and checksum commands and is also in
            // the resolve-only list.
            var wirelessSlaveCommandFormattingStrategy = new WirelessSlaveCommandFormattingStrategy();

            // Everything in this list is both resolved and exposed through the returned
            // collection, filtered by capability.
            var commandsList = new List<object>
            {
                identifyCommand,
                transactional,
                new ProxyDeviceConnectionProvider(proxy),

                #region Wired SSI Commands

                new CommonReadCommand(wirelessSlaveCommandFormattingStrategy),
                new CommonWriteCommand(wirelessSlaveCommandFormattingStrategy),
                refreshStatusCommand,
                new GattFirmwareConfigurationCommand(),
                new GattFirmwareVersionCommand(),
                new WirelessReinitializeCommand(),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataAccess, realTimeDataActiveStatusBufferFlag).LimitBufferSizeDueToConnection(transactional),
                realTimeDataAccess,
                new CommonRebootCommand(),
                realTimeDataActiveStatusBufferFlag,
                new HasWriteErrorOccurredStatusBufferFlag(0x00000040),
                new ImageBootableStatusBufferFlag(0x00000080),
                new CommonDspRunningStatusToggle(6),
                new WirelessBusyStatus(),
                new CommonMutedStatusToggle(8),
                new WirelessEchoCommandV2(),
                new NewReceiverIdAvailableStatusBufferFlag(0x00008000),
                new RadioEnabledStatusBufferFlag(0x00000008),
                new RadioEnabledRcOscillatorLoggingToggle(),
                new RadioGetRcOscillatorLogCommand(),
                new SubprogramRunningStatusBufferFlag(0x00000020),
                new WirelessCallSubprogramCommand(),
                new GaltetoChipIdentificationCommand(),
                new GetReceiverIdCommand(),
                new GetReceiverTypeCommand(),
                new GetDigitalReceiverDataCommand(),
                new StartReceiverIdDetectionCommand(),

                new CommonGattRefreshCommand(),
                new SparseWriteCommand(wirelessSlaveCommandFormattingStrategy),
                new AbortFeedbackCancellerCommand(14),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new CommonUserInterfaceEnabledStatusToggle(35),
                new CommonCalculateChecksumCommandV2(wirelessSlaveCommandFormattingStrategy),
                new ReadDataWithNoVerificationCommand(),
                new WriteDataWithNoVerificationCommand(),
                new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(
                        new WirelessSetParametersSlaveCommandFormattingStrategy(),
                        _supportedMemoriesBySetParametersCommand), int.MaxValue),
                supportedWriteStrategiesCollection,
                new GapEliminatingReadStrategy(65),
                new ResetWirelessConnectionAsHighSpeedCommand(),
                new SetWirelessConnectionSpeedCommand(),
                #endregion

                new CommonSwapEepromAndRamCommand(),
                new CommonStopToneSequenceCommand(13),

                new CommonRawStartToneSequenceCommand(),
                new ToneSequencePlayingStatusBufferFlag(0x00000010),
                new SineGeneratorActiveStatusBufferFlag(0x00000004),
                new WirelessPlayIndicatorCommandV2(true),

                new ToggleBluetoothAccessoryPairingMode(),

                //Self Diagnostics Command
                new CommonSelfDiagnosticCommands(true, selfDiagInitCommandCode: 21, selfDiagTestCommandCode: 22),
            };

            // Ids 0x31 and 0x33 give bit 0x400 the meaning ToggleSine and get a sine generator;
            // every other id, for example 0x35, maps it to StartTone with start and stop tone
            // commands.
            if (new HashSet<int>(){ 0x31, 0x33 }.Contains(_applicationId))
            {
                // Dictionary.Add throws on a key that is already present, so this relies on
                // CreateCommandSet running once per instance.
                _bitFlagToCapabilityDictionary.Add(0x400UL, Capability.ToggleSine);
                commandsList.AddRange(new List<object>
                {
                    new SineGeneratorCommandV2(true, 11, 16),
                });
            }
            else 
            {
                _bitFlagToCapabilityDictionary.Add(0x400UL, Capability.StartTone);
                commandsList.AddRange(new List<object>
                {
                    new StartToneCommand(),
                    new StopToneCommand(),
                });
            }

            //Creation of the capability constrained Get Radio Inclusive Capabilities command
            GetRadioInclusiveCapabilitiesCommand getRadioInclusiveCapabilitiesCommand;
            // Declared ahead of the branches because each branch builds the radio command
            // differently, while the IMU wrapper is built once afterwards.
            GetImuInclusiveCapabilitiesCommand getImuInclusiveCapabilitiesCommand;
            // Of the supported ids, 0x3B and 0x83 fall to the else branch; the listed ids get the
            // legacy memory refresh, an explicit fitting-session type list, copy-memory formatting
            // V2 and the wireless radio formatting strategy.
            if (new HashSet<int>() { 0x31, 0x33, 0x35, 0x37, 0x39, 0x81 }.Contains(_applicationId))
            {
                // The base capability command reads the main map, and the radio command adds the
                // radio map on top of it.
                getRadioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary), new WirelessRadioCommandFormattingStrategy(), _bitFlagToRadioCapabilityDictionary);
                commandsList.AddRange(new List<object>
                {
                    new LegacyRefreshMemoryOnBleDeviceCommand(commandCode: 0x0A),
                    new SetFittingSessionStatusCommand(new FittingSessionType[]
                    {
                        FittingSessionType.None,
                        FittingSessionType.PC,
                        FittingSessionType.MobileBasic
                    }, 0x1000UL,
                    0x2000UL),
                    new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV2(),
                        new WirelessCopyMemoryExecutionStrategy())
                });
            }
            else
            {
                // Added before the radio map is passed on, so the radio command sees the extra
                // oscillator-logging bits for these ids.
                _bitFlagToRadioCapabilityDictionary.Add(0x8UL, Capability.RFEnableOscillatorLogging);
                _bitFlagToRadioCapabilityDictionary.Add(0x10UL, Capability.RFGetOscillatorLogs);
                // Differs from the legacy branch in its formatting strategy and in the enlarged
                // radio map.
                getRadioInclusiveCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary), new SlaveCommandFormattingStrategyV2(), _bitFlagToRadioCapabilityDictionary);
                commandsList.AddRange(new List<object>
                {
                    new RefreshMemoryOnBleDeviceCommand(commandCode: 0x0A),
                    new SetFittingSessionStatusCommand(null, 0x1000UL, 0x2000UL),
                    new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV3(), new WirelessCopyMemoryExecutionStrategy()),
                    new UpdateToneLevelCommand()
                });
            }

            //Adding command to support the wrapped capabilities of Nfmi and Imu
            getImuInclusiveCapabilitiesCommand = new GetImuInclusiveCapabilitiesCommand(new GetNfmiInclusiveCapabilitiesCommand(getRadioInclusiveCapabilitiesCommand, _bitFlagToNfmiCapabilityDictionary), _bitFlagToImuCapabilityDictionary);
            // Resolve-only objects: they satisfy dependencies of the commands but are not in the
            // returned collection, so callers cannot reach them as commands.
            var capCommands = new List<object>
            {
                statusBuffer,                
                baseHeader,

                getImuInclusiveCapabilitiesCommand,
                noChecksum,
                startRealTimeDataCollectionCommand,
                stopRealTimeDataCollectionCommand,                  
                readRealTimeDataCollectionCommand,
                wirelessSlaveCommandFormattingStrategy,
                
                executeSubCommand,
                _logger
            };

            // NFMI test commands are added for every id; availability then depends on the NFMI
            // bits reported in the capability chain.
            commandsList.AddRange(new List<object>()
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
            });
            // IMU commands are also added for every id; GetImuReadingsCommand is sized by
            // SsiBufferSize.
            commandsList.AddRange(new List<object>()
            {
                new SetupImuConfigurationParametersCommand(),
                new GetImuReadingsCommand(SsiBufferSize)
            });
            
            // Resolution runs over both lists so commands can use the shared helpers; it must
            // finish before capabilities are queried, because the capability chain depends on
            // resolved objects.
            DependencyResolver.Resolve(commandsList.Concat(capCommands), null, null, null, _logger);

            // Capabilities are read once through the IMU, NFMI, radio and base layers, and only
            // commandsList is exposed, filtered by that result.
            return new CapabilityConstrainedCommandCollection(getImuInclusiveCapabilitiesCommand.GetCapabilities(), _logger, commandsList.ToArray());
        }

        /// <summary>
        /// Only stops the device queue; the flag makes repeat calls no-ops, and the
        /// null-conditional covers disposal before CreateCommandSet has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            _deviceQueue?.Dispose();
        }
    }
}
