/*
 * Serves SSI for application IDs 0x40, 0x42, 0x43 and 0x44. The constructor only stores its
 * arguments; device work begins when CreateCommandSet runs. That method starts a communication
 * queue and routes all traffic through a transactional wrapper of the connection. It then chooses
 * checksum, header, copy-memory, firmware and capability implementations by application ID and
 * collects them with fixed status flags and commands. After resolving dependencies across every
 * object, it returns a collection filtered by the capabilities the device reports. Dispose stops
 * the queue created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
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

namespace PRINOZO.FCP.Protocols.SSI.Tesla.Wired.Deprecated
{
	public class DeprecatedTeslaSsiProtocol : SsiProtocol
	{
		/// <summary>
		/// Handed to the refresh-status command that fills the shared status buffer.
		/// </summary>
		public static readonly byte SendStatusCommandCode = 7;
		public static readonly int RealTimeDataBufferSize = 128;

		/// <summary>
		/// Used both as the constant buffer length for real-time data access and as the base of the
		/// real-time-dependent protocol buffer length.
		/// </summary>
		public static readonly int SsiBufferSize = 523;
		private readonly ICategorizedLogger _logger;
		private readonly IWiredDeviceConnection _connection;
		private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;
		/// <summary>
		/// Stays null until CreateCommandSet runs. Dispose therefore uses a null-conditional call.
		/// </summary>
		private ICommunicationQueue _deviceQueue;

		private readonly int _applicationId;
		/// <summary>
		/// Maps single capability bits to Capability values for the get-capabilities command. The
		/// key type is ulong because the last two flags lie above bit 31. Bits with no entry, such
		/// as 0x00020000, have no mapping here. The capacity of 24 matches the entry count.
		/// </summary>
		private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(24)
		{
			{ 0x00000001, Capability.NoOp },
			{ 0x00000002, Capability.Read },
			{ 0x00000004, Capability.Write },
			{ 0x00000008, Capability.Reset },
			{ 0x00000010, Capability.BlockChecksum },
			{ 0x00000020, Capability.DspEnable },
			{ 0x00000040, Capability.CallSubprogram },
			{ 0x00000080, Capability.EnableOutput },
			{ 0x00000100, Capability.EnableFittingSession },
			{ 0x00000200, Capability.RefreshMemory },
			{ 0x00000400, Capability.ToggleSine },
			{ 0x00000800, Capability.PlayIndicator },
			{ 0x00001000, Capability.CopyMemory },
			{ 0x00002000, Capability.RwBlock },
			{ 0x00004000, Capability.RealTimeData },
			{ 0x00008000, Capability.SetParameters },
			{ 0x00010000, Capability.SetUI },
			{ 0x00040000, Capability.StartToneSequence },
			{ 0x00200000, Capability.ReadWriteChecksum },
			{ 0x01000000, Capability.RwBlock2 },
			{ 0x02000000, Capability.RwBlock3 },
			{ 0x04000000, Capability.RwBlock4 },
			{ 0x4000000000, Capability.SendFirmwareVersion },
			{ 0x8000000000, Capability.RadioCommands }
		};

		/// <summary>
		/// Passing null for the write-strategy override makes CreateCommandSet build the default
		/// strategy list.
		/// </summary>
		public DeprecatedTeslaSsiProtocol(IWiredDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
		{
			_connection = connection;
			_applicationId = applicationId;
			_logger = logger;
			_writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;
		}

		/// <summary>
		/// 0x41 and every other ID are rejected.
		/// </summary>
		public override bool IsProtocolApplicableToApplicationId(int applicationId)
		{
			switch (applicationId)
			{
				case 0x40:
				case 0x42:
				case 0x43:
				case 0x44:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Properties come from the application ID given at construction, not from one detected on
		/// the device.
		/// </summary>
		public override Dictionary<Common.Parameters.MemoryModel.MemoryIdentifier, Common.Parameters.MemoryModel.MemoryProperties> MemoryBankProperties
			=> SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId);

		protected override DependencyResolvingContainer CreateCommandSet()
		{
			// Validation runs before any queue is started, so an unsupported ID fails without
			// opening traffic.
			ValidateApplicationId(_applicationId);

			// The queue is started immediately and named after the connection side. Every command
			// below uses the queued connection rather than the raw one.
			_deviceQueue = new CommunicationQueue(_connection.Side.ToString(), _logger).Start();
			var queuedConnection = new TransactionalWiredDeviceConnection(_connection, _deviceQueue);

			// The same queued connection acts as both sender and receiver for exchanges.
			var dualExchange =
				new EmulateExchangeWithSendRecv(
					queuedConnection,
					queuedConnection);

			var detectApplicationIdCommand =
				IdentifyCommandFactory.
					Common.CreateIdentifyCommandFor(queuedConnection);

			// One status buffer instance is shared by the refresh command, the auto-execute toggle
			// and the dependency resolution below.
			var statusBuffer = new StatusBuffer(new byte[] { 0x00, 0x01 });

			var refreshStatusCommand = new RefreshStatusBySendStatusCommand(SendStatusCommandCode, dualExchange, statusBuffer);
			// Maps a firmware configuration version to 1588 when it lies between 8.1.0.0.0 and
			// 8.1.1.5.0 inclusive, and to 4012 otherwise. For example, 8.1.1.0.0 gives 1588 and
			// 8.2.0.0.0 gives 4012. Only the V1 copy-memory execution strategy used for 0x40, 0x42
			// and 0x43 receives it.
			Func<FirmwareConfigurationVersion, int> FwcMinComparisonFor1_5_0 = fwc =>
				fwc.CompareTo(FirmwareConfigurationVersion.Parse("8.1.0.0.0")) >= 0 &&
				fwc.CompareTo(FirmwareConfigurationVersion.Parse("8.1.1.5.0")) <= 0 ? 1588 : 4012;
			var autoExecuteEnabledStatusToggle = SsiProtocol.TryEnableAutoExecute(dualExchange, statusBuffer,
				new CommonAutoExecuteEnabledStatusToggle(0x40, 0x41), refreshStatusCommand, _logger);
			ISupportSsiChecksum checksumApplicationId;
			Protocols.Commands.Implementations.ControlStructureCommandExecution controlStructureCommandExecution;
			IFirmwareConfigurationCommand fwConfigCommand;
			ISlaveCommandFormattingStrategy headerFormattingStrategy;
			SsiGetCapabilitiesCommand getCapabilitiesCommand;
			ICopyMemoryStructureFormattingStrategy copyMemoryStructureFormattingStrategy;
			ICopyMemoryExecutionStrategy copyMemoryExecutionStrategy;
			// There are three tiers. 0x44 uses V2 for everything. 0x43 uses V2 checksum, firmware
			// configuration and header formatting but V1 control structure, capabilities and copy
			// memory. 0x40 and 0x42 use V1 throughout with no checksum support.
			if (_applicationId == 0x44)
			{
				checksumApplicationId = new SsiChecksumSupportV2();
				controlStructureCommandExecution =
					new ControlStructureCommandExecutionV2(autoExecuteEnabledStatusToggle, 12, 10);
				fwConfigCommand = new CommonFirmwareConfigurationCommandV2();
				headerFormattingStrategy = new SlaveCommandFormattingStrategyV2();
				getCapabilitiesCommand = new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary);
				copyMemoryStructureFormattingStrategy = new CopyMemoryStructureFormattingStrategyV2();
				copyMemoryExecutionStrategy = new CopyMemoryExecutionStrategyV2(13);
			}
			else if (_applicationId == 0x43)
			{
				checksumApplicationId = new SsiChecksumSupportV2();
				controlStructureCommandExecution =
					new Protocols.Commands.Implementations.ControlStructureCommandExecution(autoExecuteEnabledStatusToggle, 12, 10);
				fwConfigCommand = new CommonFirmwareConfigurationCommandV2();
				headerFormattingStrategy = new SlaveCommandFormattingStrategyV2();
				getCapabilitiesCommand = new SsiGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);
				copyMemoryStructureFormattingStrategy = new CopyMemoryStructureFormattingStrategyV1(3, 17);
				copyMemoryExecutionStrategy = new CopyMemoryExecutionStrategy(FwcMinComparisonFor1_5_0, 13);
			}
			else
			{
				checksumApplicationId = new NoSsiChecksumSupport();
				controlStructureCommandExecution =
					new Protocols.Commands.Implementations.ControlStructureCommandExecution(autoExecuteEnabledStatusToggle, 12, 10);
				fwConfigCommand = new CommonFirmwareConfigurationCommandV1();
				headerFormattingStrategy = new SlaveCommandFormattingStrategyV1();
				getCapabilitiesCommand = new SsiGetCapabilitiesCommand(_bitFlagToCapabilityDictionary);
				copyMemoryStructureFormattingStrategy = new CopyMemoryStructureFormattingStrategyV1(3, 17);
				copyMemoryExecutionStrategy = new CopyMemoryExecutionStrategy(FwcMinComparisonFor1_5_0, 13);
			}
			// Start and stop go through the chosen control-structure execution and are wrapped so
			// that the status is refreshed around each call.
			var startRealTimeDataCollectionCommand = new StartRealTimeDataCollectionCommand(controlStructureCommandExecution, 0xF);
			var stopRealTimeDataCollectionCommand = new StopRealTimeDataCollectionCommand(controlStructureCommandExecution, 0x10);
			var realTimeDataAccess = RealTimeDataAccess.CreateControlStructureAccess(
				controlStructureCommandExecution,
				refreshStatusCommand.WrapActionWithRefresh(startRealTimeDataCollectionCommand.StartRealTimeDataCollection),
				refreshStatusCommand.WrapActionWithRefresh(stopRealTimeDataCollectionCommand.StopRealTimeDataCollection),
				new ConstantProtocolBufferLength(SsiBufferSize), RealTimeDataBufferSize);
			var realTimeDataActiveStatusBufferFlag = new RealTimeDataActiveStatusBufferFlag(0x00000001);
			var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
			// A non-null override replaces the whole default list, including the gap-eliminating
			// fallback.
			var supportedWriteStrategies = _writeStrategiesCollectionOverride ?? new SupportedWriteStrategiesCollection(new IWriteStrategy[] {
				modifiedRangesWriteStrategy,
				new SpecificLocationsWriteStrategy(false),
				new SmallestRangeWriteStrategy(),
				new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, 0x41), // This should always be last in the list so that write strategies are always tried first!
			});

			ISetFittingSessionStatusCommand tonePathCmd;
			ISineGeneratorActiveStatusToggle sineGeneratorCmd;
			// Only 0x40 uses the toggle-style sine and PC fitting-session commands. The other IDs
			// use the set-style commands with None and PC session types and status bit 0x00001000.
			if (_applicationId == 0x40)
			{
				sineGeneratorCmd = new ToggleSineGeneratorCommand(0xB);
				tonePathCmd = new TogglePCFittingSessionStatusCommand(9);

			}
			else
			{
				sineGeneratorCmd = new SineGeneratorCommand(0xB);
				tonePathCmd = new SetFittingSessionStatusCommand(new [] { FittingSessionType.None, FittingSessionType.PC }, 0x00001000, null);
			}


			// These objects take part in dependency resolution but are not passed to the
			// capability-constrained collection, so capability filtering never applies to them.
			var nonCapabilityConstrainedCommands = new List<object>()
			{
				dualExchange,
				statusBuffer,
				controlStructureCommandExecution,
				getCapabilitiesCommand,
				checksumApplicationId,
				_logger
			};

			var vanillaCommands = new List<object>{
				detectApplicationIdCommand,
				sineGeneratorCmd,
				tonePathCmd, //toggle sine generator executes before set memory in case of any clicks
				queuedConnection,

				new CommonReadCommand(headerFormattingStrategy, null),
				new CommonWriteCommand(headerFormattingStrategy, null),

				refreshStatusCommand,
				fwConfigCommand};

			// This is the same list instance, not a copy, so everything added below also lands in
			// vanillaCommands.
			var maybeCommands = vanillaCommands;

			IFirmwareVersionCommand fwVersionCommand;
			if (_applicationId == 0x43 || _applicationId == 0x44)
			{
				fwVersionCommand = new CommonFirmwareVersionCommandV2(Capability.SendFirmwareVersion);
			}
			else
			{
				fwVersionCommand = new CommonFirmwareVersionCommandV1(Capability.SendFirmwareVersion);
			}

			maybeCommands.Add(fwVersionCommand);

			// The protocol buffer length depends on the real-time-data status flag and is further
			// limited by what the queued connection allows.
			maybeCommands.Add(new RealTimeDataDependentProtocolBufferLength(SsiBufferSize, realTimeDataAccess, realTimeDataActiveStatusBufferFlag).LimitBufferSizeDueToConnection(queuedConnection));

			maybeCommands.Add(realTimeDataAccess);
			maybeCommands.Add(new CommonRebootCommand());
			maybeCommands.Add(realTimeDataActiveStatusBufferFlag);
			// These constructor values are status buffer bit masks, like the checksum masks 0x10
			// and 0x20 added below.
			maybeCommands.Add(new HasWriteErrorOccurredStatusBufferFlag(0x00000040u));
			maybeCommands.Add(new ImageBootableStatusBufferFlag(0x00000080u));
			maybeCommands.Add(new CommonDspRunningStatusToggle(6));
			maybeCommands.Add(new IsBusyStatusBufferFlag(0x00000200u));
			maybeCommands.Add(new CommonMutedStatusToggle(8));
			maybeCommands.Add(new DeviceInTestModeStatusBufferFlag(0x00008000u));
			maybeCommands.Add(new CommonCallSubprogramCommand(headerFormattingStrategy, 7));
			maybeCommands.Add(new PlayIndicatorCommandV1(false));
			maybeCommands.Add(new GaltetoChipIdentificationCommand());
			maybeCommands.Add(new CommonRawStartToneSequenceCommand());
			maybeCommands.Add(new CommonStopToneSequenceCommand(0x43));
			maybeCommands.Add(new CommonLegacyRefreshMemoryCommand(0xA));
			maybeCommands.Add(new StartFeedbackCancellerCommand(0x18));
			maybeCommands.Add(new ClearFeedbackCancellerResultsCommand(0x17));
			maybeCommands.Add(new AbortFeedbackCancellerCommand(0x42));
			maybeCommands.Add(new SuppliedMemoryBankPropertyProvider(MemoryBankProperties));

			maybeCommands.Add(new CommonCalculateChecksumCommandV1(headerFormattingStrategy));
			// Verified reads and writes are wrapped in checksum-exception retry commands with a
			// setting of 3.
			maybeCommands.Add(new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3));
			maybeCommands.Add(new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3));
			maybeCommands.Add(new HeaderChecksumInvalidStatusBufferFlag(0x1 << 4));
			maybeCommands.Add(new DataChecksumInvalidStatusBufferFlag(0x1 << 5));

			maybeCommands.Add(new CopyMemoryCommand(copyMemoryStructureFormattingStrategy, copyMemoryExecutionStrategy));
			// Set-parameters always uses the Galteto formatter over the header strategy chosen
			// above, with int.MaxValue as its limit.
			maybeCommands.Add(new SetParametersCommand(new GaltetoSetParametersCommandFormattingStrategy(headerFormattingStrategy), int.MaxValue));

			maybeCommands.Add(supportedWriteStrategies);
			maybeCommands.Add(new GapEliminatingReadStrategy(0x41));
			// The UI toggle, radio toggle and EEPROM/RAM swap are offered only for 0x43 and 0x44.
			if (_applicationId == 0x43 || _applicationId == 0x44)
			{
				maybeCommands.Add(new CommonUserInterfaceEnabledStatusToggle(0x21));
				maybeCommands.Add(new RadioEnabledStatusToggleV1());
				maybeCommands.Add(new CommonSwapEepromAndRamCommand());
			}

			// Both lists are resolved together, so commands can receive the logger, status buffer
			// and exchange. This happens before the capabilities query below, which runs on the
			// get-capabilities command after it has been resolved.
			DependencyResolver.Resolve(maybeCommands.Concat(nonCapabilityConstrainedCommands), null, null, null, _logger);

			// The device's capabilities are fetched at this point, and only maybeCommands are
			// offered to the filtered collection.
			return new CapabilityConstrainedCommandCollection(getCapabilitiesCommand.GetCapabilities(), _logger,
				maybeCommands.ToArray());
		}

		/// <summary>
		/// Repeated calls return early. Only the communication queue is released here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			_disposed = true;

			_deviceQueue?.Dispose();
		}


		private bool _disposed;
	}
}
