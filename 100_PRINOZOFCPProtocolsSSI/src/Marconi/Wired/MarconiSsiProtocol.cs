/*
 * Builds the command set for the Marconi wired SSI protocol, which serves application ids 208 to
 * 211. CreateCommandSet starts a communication queue, wraps the connection so that traffic goes
 * through that queue, and runs a first dependency-resolve pass over a few core objects so that
 * auto-execute can be probed on the device. It then builds the commands with the probe result,
 * resolves everything again, filters the command objects by the capabilities the device reports,
 * and turns off the radio where the device supports it. Dispose releases the queue once.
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
using PRINOZO.FCP.Protocols.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Marconi.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wired
{
    public class MarconiSsiProtocol : SsiProtocol
    {
        /// <summary>
        /// Given to the control-structure real-time data access as its buffer size.
        /// </summary>
        public static readonly int RealTimeDataBufferSize = 128;
        /// <summary>
        /// Serves as the constant protocol buffer length for real-time access and as the base size
        /// for the real-time-dependent buffer length.
        /// </summary>
        public static readonly int SsiBufferSize = 524;
        /// <summary>
        /// Both the copy-memory formatting strategy and its boundary-aware wrapper receive this
        /// value, so they stay consistent.
        /// </summary>
        private const int AddressSizeInBits = 17;
        private readonly ICategorizedLogger _logger;
        private readonly IWiredDeviceConnection _connection;
        private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
        /// <summary>
        /// Each key is a single bit, covering bits 0 to 26 and then bits 38 and 39, which are
        /// 274877906944 and 549755813888. Bits 27 to 37 have no entry. SsiGetCapabilitiesCommand
        /// receives this map.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>
        {
            { 1, Capability.NoOp },
            { 2, Capability.Read },
            { 4, Capability.Write },
            { 8, Capability.Reset },
            { 16, Capability.BlockChecksum },
            { 32, Capability.DspEnable },
            { 64, Capability.CallSubprogram },
            { 128, Capability.EnableOutput },
            { 256, Capability.EnableFittingSession },
            { 512, Capability.RefreshMemory },
            { 1024, Capability.ToggleSine },
            { 2048, Capability.PlayIndicator },
            { 4096, Capability.CopyMemory },
            { 8192, Capability.RwBlock },
            { 16384, Capability.RealTimeData },
            { 32768u, Capability.SetParameters },
            { 65536u, Capability.DataLog },
            { 131072u, Capability.SelfDiagnostics },
            { 262144u, Capability.StartToneSequence },
            { 524288u, Capability.ClearFBC },
            { 1048576u, Capability.StartFBCInit },
            { 2097152u, Capability.ReadWriteChecksum },
            { 4194304u, Capability.RealEarMeasurements },
            { 8388608u, Capability.ReadWriteChecksum2 },
            { 16777216u, Capability.RwBlock2 },
            { 33554432u, Capability.RwBlock3 },
            { 67108864u, Capability.RwBlock4 },

            { 274877906944u, Capability.SendFirmwareVersion },
            { 549755813888u, Capability.RadioCommands },
        };
        /// <summary>
        /// Stays null until CreateCommandSet runs, so Dispose uses a null-conditional call.
        /// </summary>
        private ICommunicationQueue _deviceQueue;
        private readonly int _applicationId;
        private bool _disposed;

        /// <summary>
        /// Only stores its arguments; no device traffic happens until CreateCommandSet. A null
        /// override makes the default write strategies get built.
        /// </summary>
        public MarconiSsiProtocol(IWiredDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
        {
            _connection = connection;
            _applicationId = applicationId;
            _logger = logger;
            _writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
        }

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            // The bounds are inclusive, so 208 and 211 match while 207 and 212 do not.
            return applicationId >= 208 && applicationId <= 211;
        }

        /// <summary>
        /// This is recomputed on every access from the id given to the constructor, not from any id
        /// passed to IsProtocolApplicableToApplicationId.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties => SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            ValidateApplicationId(_applicationId);
            // The queue is named after the connection side. Start returns the queue, which is kept
            // so that Dispose can release it.
            _deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();
            var transactionalWiredDeviceConnection = new TransactionalWiredDeviceConnection(_connection, _deviceQueue);
            var isBusyStatusBufferFlag = new IsBusyStatusBufferFlag(0x0200u);
            var emulateExchangeWithSendRecv = new EmulateExchangeWithSendRecv(transactionalWiredDeviceConnection, transactionalWiredDeviceConnection);
            IRefreshStatusCommand refreshStatusCommand = new MarconiSsiRefreshStatusBySendStatusCommand();
            var statusBuffer = new StatusBuffer(new byte[] { 0, 1 });
            // This first pass gives the refresh command (built with no arguments) and the exchange
            // emulator their dependencies. It must come before TryEnableAutoExecute, which uses
            // them to talk to the device.
            DependencyResolver.Resolve(new object[] { transactionalWiredDeviceConnection, isBusyStatusBufferFlag, emulateExchangeWithSendRecv, statusBuffer, refreshStatusCommand, _logger }, logger: _logger);
            // The result goes into ControlStructureCommandExecution, so every read, write,
            // subprogram and real-time command built below depends on this probe.
            var autoexecuteSupported = TryEnableAutoExecute(emulateExchangeWithSendRecv, statusBuffer, new MarconiSsiAutoExecuteEnabledStatusToggle(), refreshStatusCommand, _logger);
            var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(transactionalWiredDeviceConnection, null);
            var noChecksumSupport = new NoSsiChecksumSupport();
            var controlStructureCommandExecution = new ControlStructureCommandExecution(autoexecuteSupported, 0x0C, 0x0A);
            var startRealTimeDataCollection = new StartRealTimeDataCollectionCommand(controlStructureCommandExecution, 0x0F);
            var stopRealTimeDataCollection = new StopRealTimeDataCollectionCommand(controlStructureCommandExecution, 0x10);
            var getCapabilities = new SsiGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);
            var commonFirmwareConfigurationCommands = new CommonFirmwareConfigurationCommandV1();
            // The start and stop actions are wrapped by the refresh status command, so real-time
            // access calls the wrapped versions instead of the raw commands.
            var realTimeDataAccess = RealTimeDataAccess.CreateControlStructureAccess(
                controlStructureCommandExecution,
                refreshStatusCommand.WrapActionWithRefresh(startRealTimeDataCollection.StartRealTimeDataCollection),
                refreshStatusCommand.WrapActionWithRefresh(stopRealTimeDataCollection.StopRealTimeDataCollection),
                new ConstantProtocolBufferLength(SsiBufferSize),
                RealTimeDataBufferSize);
            var realTimeDataActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(0x0001u);
            // Returns 0x0698 only when the firmware configuration equals one of the two listed
            // versions and 0x0634 otherwise. For example, 6.1.31.4.0 gives 0x0698 and 6.1.31.2.0
            // gives 0x0634. The strings are parsed again on every call.
            Func<FirmwareConfigurationVersion, int> buildingBlockNonSsiBitMaskLength = fwc =>
            {
                return new[] { "6.1.31.1.0", "6.1.31.4.0" }.Any(v => FirmwareConfigurationVersion.Parse(v).Equals(fwc)) ? 0x0698 : 0x0634;
            };
            var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
            // An override replaces the whole collection. In the default, the gap-eliminating
            // strategy reuses the same modified-ranges instance and uses the same 65-word gap
            // threshold as the read strategy at the end of the implementation list.
            var supportedWriteStrategies = _writeStrategiesCollectionOverride
                                       ?? new SupportedWriteStrategiesCollection(modifiedRangesWriteStrategy,
                                                                                 new SpecificLocationsWriteStrategy(false),
                                                                                 new SmallestRangeWriteStrategy(),
                                                                                 new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, minimumAllowedGapSizeInWords: 65));
            var slaveCommandFormattingStrategy = new SlaveCommandFormattingStrategyV1();
            // These objects take part in the second resolve pass but are not handed to the
            // capability-constrained collection.
            var commands = new List<object> {
                emulateExchangeWithSendRecv,
                statusBuffer,
                controlStructureCommandExecution,
                getCapabilities,
                noChecksumSupport,
                _logger,
            };
            // Every entry here is both resolved and placed in the capability-constrained
            // collection.
            var implementations = new List<object>
            {
                identifyCommand,
                transactionalWiredDeviceConnection,
                new EepromBoundaryAwareRead(new CommonReadCommand(slaveCommandFormattingStrategy, controlStructureCommandExecution)),
                new EepromBoundaryAwareWrite(new CommonWriteCommand(slaveCommandFormattingStrategy, controlStructureCommandExecution)),
                new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataAccess, realTimeDataActiveStatusBufferFlag).LimitBufferSizeDueToConnection(transactionalWiredDeviceConnection),
                new CommonFirmwareVersionCommandV1(Capability.SendFirmwareVersion),
                new CommonRebootCommand(),
                new EepromBoundaryAwareChecksum(new CommonCalculateChecksumCommandV1(slaveCommandFormattingStrategy)),
                new CommonDspRunningStatusToggle(6),
                new CommonCallSubprogramCommand(slaveCommandFormattingStrategy, 7),
                new CommonMutedStatusToggle(8),
                new TogglePCFittingSessionStatusCommand(9),
                new ToggleSineGeneratorCommand(11),
                new CommonLegacyRefreshMemoryCommand(10),
                new PlayIndicatorCommandV1(false),
                new MarconiSsiRadioEnabledStatusToggle(),
                refreshStatusCommand,
                commonFirmwareConfigurationCommands,
                realTimeDataAccess,
                realTimeDataActiveStatusBufferFlag,
                isBusyStatusBufferFlag,
                new CommonRawStartToneSequenceCommand(),
                new CommonStopToneSequenceCommand(0x53),
                new StartFeedbackCancellerCommand(0x18),
                new ClearFeedbackCancellerResultsCommand(0x17),
                new AbortFeedbackCancellerCommand(0x52),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3),
                new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3),
                new CommonSelfDiagnosticCommands(false, null, null, 0x14, 0x15),
                new HeaderChecksumInvalidStatusBufferFlag(0x10),
                new HasWriteErrorOccurredStatusBufferFlag(0x40),
                new DataChecksumInvalidStatusBufferFlag(0x20),
                new EepromBoundaryAwareCopyMemoryCommand(new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV1(3, AddressSizeInBits), new CopyMemoryExecutionStrategy(buildingBlockNonSsiBitMaskLength, 13)), addressSizeInBits: AddressSizeInBits),
                new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(slaveCommandFormattingStrategy), int.MaxValue),
                supportedWriteStrategies,
                new GapEliminatingReadStrategy(minimumAllowedGapSizeInWords: 65)
            };
            // The second pass resolves implementations together with commands, so implementations
            // can obtain objects such as getCapabilities or the status buffer.
            DependencyResolver.Resolve(implementations.Concat(commands).ToList(), logger: _logger);
            // GetCapabilities is called only after the second resolve pass, and its result decides
            // which implementations the collection exposes.
            var constrainedCollection = new CapabilityConstrainedCommandCollection(getCapabilities.GetCapabilities(), _logger, implementations.ToArray());
            // Runs after the collection exists, so that the radio toggle it holds can be used.
            DisableRadioIfAvailable(constrainedCollection);
            return constrainedCollection;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing. The disposing argument is not examined, so
            // the queue is released on both disposal paths.
            if (_disposed)
                return;
            _disposed = true;

            _deviceQueue?.Dispose();
        }
    }
}
