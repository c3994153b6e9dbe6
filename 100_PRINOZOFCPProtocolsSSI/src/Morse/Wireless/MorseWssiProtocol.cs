/*
 * Assembles the command set used over a Bluetooth LE device connection for application IDs 113 and
 * 115. The constructor only stores its inputs. CreateCommandSet validates the configured ID,
 * starts a communication queue and wraps the connection in it, then builds every command and
 * shared helper. It also asks the device for its application ID to pick the fitting-session
 * command, resolves injected dependencies across all objects, and returns the commands together
 * with the capabilities the device reports. Dispose stops the queue, which exists only once
 * CreateCommandSet has run.
 */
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
using PRINOZO.FCP.Protocols.SSI.Morse.Wired;
using PRINOZO.FCP.Protocols.SSI.Morse.Wireless.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wireless;
using PRINOZO.FCP.Protocols.SSI.Wireless.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wireless
{
    public class MorseWssiProtocol : SsiProtocol
    {
        /// <summary>
        ///     The size of the real-time-data buffer in bytes
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        /// <summary>
        /// Full SSI buffer length in bytes, used as the starting value for the buffer-length trait,
        /// which adjusts it for real-time data and then caps it by the connection.
        /// </summary>
        public static readonly int SsiBufferSize = 523;

        /// <summary>
        /// Address width handed to the copy-memory formatting strategy; 17 bits cover addresses 0
        /// to 131071.
        /// </summary>
        private const int AddressSizeInBits = 17;
        private readonly int _applicationId;
        private readonly IBleDeviceConnection _connection;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// When this is null, CreateCommandSet builds the default list of write strategies instead.
        /// </summary>
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;

        /// <summary>
        /// Maps each single-bit flag of a 64-bit capability word to a Capability and is handed to
        /// SsiGetCapabilitiesCommand. It has 30 entries, matching the initial capacity; bits 16,
        /// 19, 20 and 27 to 31 have no entry.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(30)
        {
            {0x0000000000000001, Capability.NoOp},
            {0x0000000000000002, Capability.Read},
            {0x0000000000000004, Capability.Write},
            {0x0000000000000008, Capability.Reset},
            {0x0000000000000010, Capability.BlockChecksum},
            {0x0000000000000020, Capability.DspEnable},
            {0x0000000000000040, Capability.CallSubprogram},
            {0x0000000000000080, Capability.EnableOutput},
            {0x0000000000000100, Capability.EnableFittingSession},
            {0x0000000000000200, Capability.RefreshMemory},
            {0x0000000000000400, Capability.ToggleSine},
            {0x0000000000000800, Capability.PlayIndicator},
            {0x0000000000001000, Capability.CopyMemory},
            {0x0000000000002000, Capability.RwBlock},
            {0x0000000000004000, Capability.RealTimeData},
            {0x0000000000008000, Capability.SetParameters},
            {0x0000000000020000, Capability.SelfDiagnostics},
            {0x0000000000040000, Capability.StartToneSequence},
            {0x0000000000200000, Capability.ReadWriteChecksum},
            {0x0000000000400000, Capability.RealEarMeasurements},
            {0x0000000000800000, Capability.ReadWriteChecksum2},
            {0x0000000001000000, Capability.RwBlock2},
            {0x0000000002000000, Capability.RwBlock3},
            {0x0000000004000000, Capability.RwBlock4},
            {0x0000000100000000, Capability.RFEnable},
            {0x0000000200000000, Capability.WirelessRefresh},
            {0x0000000400000000, Capability.SparseWrite},
            {0x0000000800000000, Capability.StartHighSpeedMode},
            {0x0000001000000000, Capability.StartIPhoneHighSpeedMode},
            {0x0000002000000000, Capability.SPITest}
        };

        /// <summary>
        /// Assigned only in CreateCommandSet, so it is null until then, which is why Dispose uses a
        /// null-conditional call.
        /// </summary>
        private ICommunicationQueue _deviceQueue;
        private bool _disposed;

        public MorseWssiProtocol(IBleDeviceConnection connection,
                                 int applicationId,
                                 ICategorizedLogger logger,
                                 ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _connection = connection;
            _applicationId = applicationId;
            _logger = logger;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        /// <summary>
        /// Only IDs 113 and 115 match; any other value returns false.
        /// </summary>
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return applicationId == 113
                || applicationId == 115;
        }

        /// <summary>
        /// Looked up again on every access from the ID given to the constructor, not from the ID
        /// the device reports.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties
        {
            get { return SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId); }
        }

        /// <returns>Commands with automatically resolved dependencies</returns>
        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Runs first, so an invalid configured ID fails before a queue is started or any
            // device traffic happens.
            ValidateApplicationId(_applicationId);

            // The queue is named after the connection side and started before the wrapper that
            // uses it is built.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();
            // The raw connection is used only to name and wrap the queue; everything below that is
            // given a connection receives this wrapper instead.
            var wrappedConnection = new TransactionalBluetoothDeviceConnection(_connection, _deviceQueue);

            var processSlaveCommand = new WirelessProcessSlaveCommand();
            var executeSlaveCommand = new WirelessExecuteSlaveCommand();
            var wssiReadRealTimeDataCommand = new MorseWssiReadRealTimeDataCommand();

            // The direct cast throws InvalidCastException if the wrapper does not implement
            // IBluetoothGattAccess.
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor((IBluetoothGattAccess)wrappedConnection);
            var firmwareVersionCommand = new GattFirmwareVersionCommand(null);
            var firmwareConfigurationCommand = new GattFirmwareConfigurationCommand(wrappedConnection);

            // This queries the device now, before dependency resolution. The returned ID, not
            // _applicationId, decides the fitting-session command below.
            var applicationId = identifyCommand.IdentifyApplicationId();
            // Capabilities are decoded with the bit map above; this command is listed as a
            // dependency, not as a returned command.
            var capabilitiesCommand = new SsiGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);

            // The start and stop delegates send slave commands 0x0F and 0x10 through
            // executeSlaveCommand. The read delegate is bound to wssiReadRealTimeDataCommand now,
            // but that command's injected fields get their values only from the Resolve call at
            // the end.
            var realTimeDataAccess = new RealTimeDataAccess(new StartRealTimeDataCollectionCommand(executeSlaveCommand, 0x0F).StartRealTimeDataCollection,
                                                            new StopRealTimeDataCollectionCommand(executeSlaveCommand, 0x10).StopRealTimeDataCollection,
                                                            wssiReadRealTimeDataCommand.ReadRealTimeData,
                                                            RealTimeDataBufferSize);

            var rtdActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(0x0001);
            var statusBuffer = new StatusBuffer(CommonWirelessStatus.DefaultWirelessStatus);
            var checksumAccess = new NoSsiChecksumSupport();
            var slaveCommandFormattingStrategy = new SlaveCommandFormattingStrategyV1();

            // This one instance is both the first strategy in the default list and the inner
            // strategy of the gap-eliminating strategy.
            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();

            // The write strategies can be supplied through the constructor; otherwise these defaults are used.
            var strategies = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(modifiedRangesWriteStrategy,
                                                                                                          new CompactSpecificLocationsWriteStrategy(alwaysSkipVerification: true),
                                                                                                          new SpecificLocationsWriteStrategy(true),
                                                                                                          new SmallestRangeWriteStrategy(),
                                                                                                          new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, 65));

            // ID 113 gets the toggle command; every other reported ID gets the set command with
            // the None and PC session types. The cast on the second branch gives the conditional
            // expression a common type.
            var fittingSessionCommand = applicationId == 113
                                            ? new TogglePCFittingSessionStatusCommand(9)
                                            : (ISetFittingSessionStatusCommand)
                                              new SetFittingSessionStatusCommand(new[] {FittingSessionType.None, FittingSessionType.PC}, 0x00001000);

            // Passing false makes SetRadioEnabledAsync send the radio command without expecting a
            // response.
            var radioEnableAccess = new MorseRadioEnabledStatusToggle(false);

            var muteCommand = new CommonMutedStatusToggle(0x08);
            var sineGeneratorCommand = new SineGeneratorCommand(11);
            // Self-diagnostics use init code 0x14 and test code 0x15, with no fixed durations for
            // running diagnostics or recording a baseline.
            var selfDiagnosticCommands = new CommonSelfDiagnosticCommands(false,
                                                                          performDiagnosticsDuration: null,
                                                                          recordDiagnosticBaselineDuration: null,
                                                                          selfDiagInitCommandCode: 0x14,
                                                                          selfDiagTestCommandCode: 0x15);

            var gattRefreshCommand = new CommonGattRefreshCommand();

            // Starts from 523 bytes, depends on the real-time data access and its active flag, and
            // is then limited by what the wrapped connection allows.
            var realTimeDataAwareWirelessSsiBufferSizeTrait =
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize,
                                                              realTimeDataAccess,
                                                              rtdActiveStatusBufferFlag).LimitBufferSizeDueToConnection(wrappedConnection);

            var enabledPresetsCommand = new GattGetEnabledPresetsCommand();

            // Copies use 3-byte words and 17-bit addresses, and the formatting strategy rejects
            // the Bluetooth memories. The execution strategy's selector parses both version
            // strings on each call. A firmware configuration equal to 7.1.0.1.0 yields 0x0698,
            // while any other, such as 7.2.0.0.0, yields 0x0634.
            var copyMemoryCommand = new CopyMemoryCommand(new MorseCopyMemoryStructureFormattingStrategy(3, AddressSizeInBits),
                                                          new CopyMemoryExecutionStrategy(id => new[] {"7.1.0.0.0", "7.1.0.1.0"}.Any(version => FirmwareConfigurationVersion.Parse(version).Equals(id))
                                                                                                    ? 0x0698
                                                                                                    : 0x0634,
                                                                                          13));
            var setParametersCommand = new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(slaveCommandFormattingStrategy), int.MaxValue);

            // These objects take part in dependency resolution but are not placed in the returned
            // collection, so they are reachable only as injected dependencies.
            var dependencies = new List<object>
                               {
                                   processSlaveCommand,
                                   executeSlaveCommand,
                                   statusBuffer,
                                   capabilitiesCommand,
                                   checksumAccess,
                                   _logger
                               };

            // Each object here is both resolved and handed to the returned collection.
            var commands = new List<object>
                           {
                               wrappedConnection,
                               identifyCommand,
                               firmwareVersionCommand,
                               firmwareConfigurationCommand,
                               new WirelessEchoCommandV2(),
                               new WirelessRefreshStatusCommand(),
                               new CommonRebootCommand(),
                               new LegacyRefreshMemoryOnBleDeviceCommand(null, 0x0A),
                               new EepromBoundaryAwareRead(new CommonReadCommand(slaveCommandFormattingStrategy,
                                                                                 processSlaveCommand)),
                               new EepromBoundaryAwareWrite(new CommonWriteCommand(slaveCommandFormattingStrategy,
                                                                                   executeSlaveCommand)),
                               selfDiagnosticCommands,
                               gattRefreshCommand,
                               realTimeDataAwareWirelessSsiBufferSizeTrait,
                               realTimeDataAccess,
                               wssiReadRealTimeDataCommand,
                               rtdActiveStatusBufferFlag,
                               radioEnableAccess,
                               new HasWriteErrorOccurredStatusBufferFlag(0x40),
                               new ImageBootableStatusBufferFlag(0x80),
                               new CommonDspRunningStatusToggle(6),
                               new IsBusyStatusBufferFlag(0x0200),
                               muteCommand,
                               fittingSessionCommand,
                               sineGeneratorCommand,
                               new DeviceInTestModeStatusBufferFlag(0x8000),
                               new CommonCallSubprogramCommand(slaveCommandFormattingStrategy, 0x07),
                               new PlayIndicatorCommandV1(false),
                               new CommonRawStartToneSequenceCommand(),
                               new CommonStopToneSequenceCommand(13),
                               new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                               new BluetoothMemoryReadingChecksumCommand(new EepromBoundaryAwareChecksum(new CommonCalculateChecksumCommandV1(slaveCommandFormattingStrategy))),
                               new ReadDataWithNoVerificationCommand(),
                               new WriteDataWithNoVerificationCommand(),
                               new GattVolumeLevelCommand(),
                               enabledPresetsCommand,
                               copyMemoryCommand,
                               setParametersCommand,
                               new SparseWriteCommand(slaveCommandFormattingStrategy),
                               strategies,
                               new GapEliminatingReadStrategy(65),
                               new ResetWirelessConnectionAsHighSpeedCommand(),
                               new SetWirelessConnectionSpeedCommand(),
                               new CommonSwapEepromAndRamCommand()
                           };

            // Fills the injected fields of all command and dependency objects together. It comes
            // before the capabilities query below, which uses the resolved capabilitiesCommand.
            DependencyResolver.Resolve(commands.Concat(dependencies), null, null, null, _logger);

            // GetCapabilities is called once here, during construction, and its result is passed
            // along with the command array.
            return new CapabilityConstrainedCommandCollection(capabilitiesCommand.GetCapabilities(),
                                                              _logger,
                                                              commands.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return early, so the queue is disposed at most once; the disposing
            // argument is not consulted.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _deviceQueue?.Dispose();
        }
    }
}
