/*
 * Builds the command set for Roxo devices on the SSI protocol. CreateCommandSet starts a
 * communication queue on the wired connection, routes all traffic through a transactional wrapper,
 * and resolves a status buffer early so auto-execute can be switched on before the
 * control-structure commands are built. It then assembles the real-time data, read, write and
 * status commands, injects their dependencies in one pass, asks the device for its capabilities,
 * and returns only the commands those capabilities allow. Dispose stops the queue created by
 * CreateCommandSet.
 */
namespace PRINOZO.FCP.Protocols.SSI.Roxo
{
    using System.Collections.Generic;
    using System.Linq;
    using FCP.Programmers;
    using FCP.Programmers.Connection;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters;
    using PRINOZO.FCP.Protocols.BufferLength;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.Commands.Implementations;
    using Roxo.Commands;
    using PRINOZO.FCP.Protocols.BRASATEC.Roxo.Commands;
    using Wired;
    using Wired.BufferLength;
    using Wired.Commands.Implementations;
    using Wired.RealTimeData;
    using Wired.Strategies;
    using Wired.Strategies.Implementations;

    public class RoxoSsiProtocol : SsiProtocol
    {
        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
        /// <summary>
        /// Assigned only in CreateCommandSet, so it stays null until a command set has been built.
        /// </summary>
        private ICommunicationQueue _deviceQueue;

        [NeedsDependency]
        private readonly IBusyStatus _injectedBusyStatus;

        private readonly int _applicationId;
        private bool _disposed;

        /// <summary>
        /// Each key is a single bit of the value built by RoxoGetCapabilitiesCommand; the 30
        /// entries cover bits 0 to 29, so bit 17 (1 &lt;&lt; 17, 131072) set by the device stands
        /// for SetParameters.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary =
            new Dictionary<ulong, Capability>(30)
            {
                {1, Capability.RoxoVerifyEeprom},
                {2, Capability.BlockChecksum},
                {4, Capability.CallSubprogram},
                {8, Capability.EnableOutput},
                {16, Capability.RoxoReadFastLogMean},
                {32, Capability.RoxoReadAllFastLogMeans},
                {64, Capability.RoxoGetVolume},
                {128, Capability.RoxoSetVolume},
                {256, Capability.EnableFittingSession},
                {512, Capability.RefreshMemory},
                {1024, Capability.ToggleSine},
                {2048, Capability.RoxoToggleNoise},
                {4096, Capability.RoxoPulseTones},
                {8192, Capability.RoxoCaptureSpectrum},
                {16384, Capability.CopyMemory},
                {32768, Capability.RwBlock},
                {65536, Capability.RoxoRealTimeStreaming},
                {1 << 17, Capability.SetParameters},
                {1 << 18, Capability.DspEnable},
                {1 << 19, Capability.DataLog},
                {1 << 20, Capability.RoxoFbcAbort},
                {1 << 21, Capability.ClearFBC},
                {1 << 22, Capability.StartToneSequence},
                {1 << 23, Capability.RoxoRealTimeDataV2},
                {1 << 24, Capability.RealEarMeasurements},
                {1 << 25, Capability.SelfDiagnostics},
                {1 << 26, Capability.RoxoEepromChecksums},
                {1 << 27, Capability.RoxoVoiceIndicators},
                {1 << 28, Capability.RoxoEventDemo},
                {1 << 29, Capability.RoxoRealTimeDataV3}
            };

        /// <summary>
        /// Only stores its arguments; no device traffic happens until CreateCommandSet runs.
        /// </summary>
        public RoxoSsiProtocol(IWiredDeviceConnection deviceConnection,
                               int applicationId,
                               ICategorizedLogger logger,
                               ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _connection = deviceConnection;
            _applicationId = applicationId;
            _logger = logger;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            // Only the application IDs 0xa2 and 0xa3 are accepted, whatever _applicationId holds.
            return applicationId == 0xa2 || applicationId == 0xa3;
        }

        public override Dictionary<PRINOZO.Common.Parameters.MemoryModel.MemoryIdentifier, PRINOZO.Common.Parameters.MemoryModel.MemoryProperties> MemoryBankProperties
        {
            // Looked up again from the stored application ID on every get.
            get { return SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId); }
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // The application ID is checked before the queue is started or any device traffic
            // takes place.
            ValidateApplicationId(_applicationId);

            // The queue is named after the connection side and kept in a field so Dispose can stop
            // it.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();

            // The same transactional object serves as both sending and receiving side, so
            // exchange-style calls also go through the queue.
            var transactionalDeviceConnection = new TransactionalWiredDeviceConnection(_connection, _deviceQueue);
            var connection = new EmulateExchangeWithSendRecv(transactionalDeviceConnection, transactionalDeviceConnection);
            // The identify command is built on the transactional connection, so it also goes
            // through the queue.
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(transactionalDeviceConnection, null);

            var refreshStatusCommand = new RefreshStatusBySendStatusCommand(7, null, null);
            var memoryManager = new StatusBuffer(
                new byte[]
                {
                    0,
                    1
                }
            );
            // The status buffer is resolved here, ahead of the main pass, because
            // TryEnableAutoExecute uses it to talk to the device right away.
            DependencyResolver.Resolve(new object[] { memoryManager, connection, memoryManager, _logger }, null, null, null, _logger);

            // The result tells the control-structure execution below whether auto-execute was
            // turned on in device memory.
            var autoExecuteEnabledInMemory = TryEnableAutoExecute(connection,
                                                                  memoryManager,
                                                                  new CommonAutoExecuteEnabledStatusToggle(64, 65),
                                                                  refreshStatusCommand,
                                                                  _logger);

            var checksumSupport = new NoSsiChecksumSupport();
            // This execution trait is shared by the real-time data start and stop commands and the
            // real-time data accessor.
            var executeControlStructTrait = new ControlStructureCommandExecution(autoExecuteEnabledInMemory,
                                                                                 10,
                                                                                 10);

            // Start and stop use the same control-structure execution with different command
            // values.
            var startRtdCommand = new StartRealTimeDataCollectionCommand(executeControlStructTrait, 22);
            var stopRtdCommand = new StopRealTimeDataCollectionCommand(executeControlStructTrait, 23);

            // This command does not go into the returned collection; it is used below to read the
            // device's capabilities.
            var getCapabilitiesCommand = new RoxoGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);

            // Built without arguments; its injected connection and logger are filled by the main
            // resolve below.
            var fwcCommand = new RoxoFirmwareConfigurationCommand();

            // Create the real time data accessor and link in command actions.
            var realTimeDataAccess = RealTimeDataAccess.CreateControlStructureAccess(executeControlStructTrait,
                                                                                     refreshStatusCommand.WrapActionWithRefresh(startRtdCommand.StartRealTimeDataCollection),
                                                                                     refreshStatusCommand.WrapActionWithRefresh(stopRtdCommand.StopRealTimeDataCollection),
                                                                                     new ConstantProtocolBufferLength(SsiBufferSizeMaxBytes),
                                                                                     RealTimeDataBufferSize);

            // One flag instance is shared by the buffer-length limiter and the command list, so
            // both read the same status bit.
            var rtdActiveFlag = new RealTimeDataActiveStatusBufferFlag(1);

            // The same instance appears in the default list and inside the gap-eliminating
            // strategy.
            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
            // An override replaces the whole default list, and the strategies built here then go
            // unused.
            var supportedWriteStrategies = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(
                new IWriteStrategy[]
                {
                    modifiedRangesWriteStrategy,
                    new SpecificLocationsWriteStrategy(false),
                    new SmallestRangeWriteStrategy(),
                    new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, 65)
                }
            );

            // These objects are given to the resolver but not to the command collection, so they
            // act only as dependencies of other commands.
            var appSpecificDependencies = new List<object>
            {
                connection,
                memoryManager,
                executeControlStructTrait,
                getCapabilitiesCommand,
                checksumSupport,
                _logger
            };
            // Only these entries become commands in the returned collection; several of them have
            // their fields filled by the resolve call that follows.
            var ssiDependencies = new List<object>
            {
                identifyCommand,
                transactionalDeviceConnection,
                new CommonReadCommand(new RoxoSsiControlStructureFormattingStrategy(), null),
                new CommonWriteCommand(new RoxoSsiControlStructureFormattingStrategy(), null),
                fwcCommand,
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSizeMaxBytes, realTimeDataAccess, rtdActiveFlag).LimitBufferSizeDueToConnection(transactionalDeviceConnection),
                realTimeDataAccess,
                new CommonRebootCommand(),
                new CommonCallSubprogramCommand(new RoxoSsiControlStructureFormattingStrategy(), 8),
                new RoxoReadFastLogMeansCommand(),
                new CommonLegacyRefreshMemoryCommand(15),
                new RoxoChipIdentificationCommand(),
                new RoxoPlayIndicatorCommand(new RoxoSsiControlStructureFormattingStrategy()),
                new CommonDataLogCommand(25, 26),
                new CommonSelfDiagnosticCommands(false, null, null, 28, 29),
                refreshStatusCommand,
                new CommonDspRunningStatusToggle(7),
                _injectedBusyStatus ?? new IsBusyStatusBufferFlag(512),
                new CommonMutedStatusToggle(9),
                new RoxoSetFittingSessionStatusCommand(14),
                new ToggleSineGeneratorCommand(16),
                new DeviceInTestModeStatusBufferFlag(32768),
                rtdActiveFlag,
                new HasWriteErrorOccurredStatusBufferFlag(64),
                new ImageBootableStatusBufferFlag(128),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new RoxoClearFbc(),
                new RetryOnChecksumExceptionReadCommand(new ReadDataWithReadVerifyCommand(), 3),
                new RetryOnChecksumExceptionWriteCommand(new WriteDataWithReadVerifyCommand(), 3),
                new HeaderChecksumInvalidStatusBufferFlag(16),
                new DataChecksumInvalidStatusBufferFlag(32),
                new CopyMemoryCommand(new RoxoCopyMemoryStructureFormattingStrategy(),
                                      new CopyMemoryExecutionStrategy(fwc => 3317, 20)),
                new SetParametersCommand(new RoxoSetParametersCommandFormattingStrategy(new RoxoSsiControlStructureFormattingStrategy())),
                supportedWriteStrategies,
                new GapEliminatingReadStrategy(65)
            };

            // One resolve over both lists lets any command draw on objects from either list.
            DependencyResolver.Resolve(ssiDependencies.Concat(appSpecificDependencies), null, null, null, _logger);

            // This talks to the device, so it has to come after the resolve that fills the
            // command's dependencies.
            var capabilities = getCapabilitiesCommand.GetCapabilities();
            // Read, Write and Reset are added whatever the device reports.
            capabilities.UnionWith(new[] {Capability.Read, Capability.Write, Capability.Reset});

            // The device capabilities decide which of the commands are exposed.
            var capabilityConstrainedCommandCollection = new CapabilityConstrainedCommandCollection(capabilities, _logger, ssiDependencies.ToArray());

            // Runs on the finished collection, so it can use the commands the capabilities allow.
            DisableRadioIfAvailable(capabilityConstrainedCommandCollection);

            return capabilityConstrainedCommandCollection;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here, so the queue is disposed at most once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // The null check covers a protocol disposed before CreateCommandSet ever created the
            // queue.
            _deviceQueue?.Dispose();
        }

        // The desired buffer size we anticipate using for RTD collection.
        public static readonly int RealTimeDataBufferSize = 128;

        // The amount of buffer space defined in the SSI spec.
        public static readonly int SsiBufferSizeMaxBytes = 522;
    }
}
