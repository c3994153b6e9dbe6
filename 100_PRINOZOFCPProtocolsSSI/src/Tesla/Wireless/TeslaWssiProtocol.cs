/*
 * Builds the command set for a wireless SSI device reached over a BLE connection, tailored to its
 * application id. The constructor sets the buffer size and adjusts the capability bit map per id.
 * CreateCommandSet then starts a communication queue, wraps the connection in it, builds shared
 * helpers such as real-time data access and write strategies, and assembles two object lists. Both
 * lists are resolved together, but only the per-device list goes into the returned collection,
 * which is constrained by the capabilities the device reports. Dispose releases only the queue
 * created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.SSI.Tesla.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Tesla.Wireless.Commands;
using Capability = PRINOZO.FCP.Protocols.SSI.Wired.Capability;
using PRINOZO.FCP.Protocols.SSI.Wireless;
using PRINOZO.FCP.Protocols.SSI.Wireless.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Tesla.Wireless
{
	public class TeslaWssiProtocol : SsiProtocol
	{
		public static readonly byte SendStatusCommandCode = 0x07;
		public static readonly int RealTimeDataBufferSize = 128;

		private readonly ICategorizedLogger _logger;
		private readonly IBleDeviceConnection _connection;
		private ICommunicationQueue _deviceQueue;
		private readonly int _applicationId;
		private readonly ISupportedWriteStrategiesCollection _writeStrategiesCollectionOverride;

		private bool _disposed;
		
		/// <summary>
		/// Default buffer length for ids other than Fireside1. CreateCommandSet feeds it into
		/// RealTimeDataDependentProtocolBufferLength, which is then limited further by the
		/// connection.
		/// </summary>
		public readonly int SsiBufferSize = 524;

		/// <summary>
		/// Maps each bit of the device's capability mask to a Capability, and capacity 25 equals
		/// the entry count. Keys are single bits: for example, 0x4000 is bit 14 (RealTimeData) and
		/// 0x0008000000000 is bit 39 (RadioCommands). It is per instance so that the Ange1 branch
		/// of the constructor can alter it.
		/// </summary>
		private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary = new Dictionary<ulong, Capability>(25)
		{
			{ 0x0001, Capability.NoOp },
			{ 0x0002, Capability.Read },
			{ 0x0004, Capability.Write },
			{ 0x0008, Capability.Reset },
			{ 0x0010, Capability.BlockChecksum },
			{ 0x0020, Capability.DspEnable },
			{ 0x0040, Capability.CallSubprogram },
			{ 0x0080, Capability.EnableOutput },
			{ 0x0100, Capability.EnableFittingSession },
			{ 0x0200, Capability.RefreshMemory },
			{ 0x0400, Capability.ToggleSine },
			{ 0x0800, Capability.PlayIndicator },
			{ 0x1000, Capability.CopyMemory },
			{ 0x2000, Capability.RwBlock },
			{ 0x4000, Capability.RealTimeData },
			{ 0x8000, Capability.SetParameters },
			{ 0x00010000, Capability.SetUI },
			{ 0x00020000, Capability.GetReceiverId },
			{ 0x00040000, Capability.StartToneSequence },
			{ 0x01000000, Capability.RwBlock2 },
			{ 0x02000000, Capability.RwBlock3 },
			{ 0x04000000, Capability.RwBlock4 },
			{ 0x0002000000000, Capability.Reinitialize },
			{ 0x0004000000000, Capability.SendFirmwareVersion },
			{ 0x0008000000000, Capability.RadioCommands }
		};

		/// <summary>
		/// Separate bit map for the radio capability mask, handed to
		/// GetRadioInclusiveCapabilitiesCommand alongside the main map. Capacity 7 matches its
		/// entries, and bits 0x0008, 0x0010, 0x0100 and 0x0200 have no entry.
		/// </summary>
		private readonly Dictionary<ulong, Capability> _bitFlagToRadioCapabilityDictionary = new Dictionary<ulong, Capability>(7)
		{
			{ 0x0001, Capability.RFReadRegisters },
			{ 0x0002, Capability.RFWriteRegisters },
			{ 0x0004, Capability.RFTrimAndTune },
			{ 0x0020, Capability.RFEnable },
			{ 0x0040, Capability.RFGetRssiTestResults },
			{ 0x0080, Capability.RFContinuousWaveTimedExtended },
			{ 0x0400, Capability.RFMfgTest }
		};

		public TeslaWssiProtocol(IBleDeviceConnection connection, int applicationId, ICategorizedLogger logger, ISupportedWriteStrategiesCollection writeStrategiesCollectionOverride = null)
		{
			// Connection and logger must be non-null. The write-strategy override may be null, in
			// which case CreateCommandSet builds the default collection.
			_connection = connection.ThrowIfNull("connection");
			_applicationId = applicationId;
			_logger = logger.ThrowIfNull("logger");
			_writeStrategiesCollectionOverride = writeStrategiesCollectionOverride;

			if (_applicationId == ApplicationKnownIds.Fireside1)
			{
				// Fireside1 gets 106 bytes and every other id keeps 524. The readonly field can be
				// reassigned here only because this runs inside the constructor.
				SsiBufferSize = 106;
			}

			if (_applicationId == ApplicationKnownIds.Ange1)
			{
				// For Ange1, bit 0x0400 reports StartTone instead of ToggleSine, and removing key
				// 0x0040000 (0x40000) drops StartToneSequence. This matches the tone commands that
				// CreateCommandSet registers only for Ange1.
				_bitFlagToCapabilityDictionary[0x0400] = Capability.StartTone;
				_bitFlagToCapabilityDictionary.Remove(0x0400000);
				_bitFlagToCapabilityDictionary.Remove(0x0040000);
			}
		}

		public override bool IsProtocolApplicableToApplicationId(int applicationId)
		{
			switch (applicationId)
			{
				case ApplicationKnownIds.ILEAR1: //appId 71
				case ApplicationKnownIds.C2P1: //appId 73
				case ApplicationKnownIds.Royal1: //appId 76
				case ApplicationKnownIds.Ouch1: //appId 81
				case ApplicationKnownIds.Fireside1: //appId 77
					return true;
				case ApplicationKnownIds.Ange1: //appId 84
					return true;
			}

			return false;
		}

		public override System.Collections.Generic.Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties
		{
			// Looked up again on each read from the id given to the constructor. CreateCommandSet
			// wraps the result in SuppliedMemoryBankPropertyProvider.
			get { return SsiMemoryBankProperties.GetMemoryBankPropertiesForAppId(_applicationId); }
		}

		protected override DependencyResolvingContainer CreateCommandSet()
		{
			// Runs before the queue is created, so if validation throws there is no queue for
			// Dispose to release.
			ValidateApplicationId(_applicationId);
			var bluetoothGattAdapter = _connection.Side;
			// Kept in a field so Dispose can release it. It is named after the connection's Side
			// value and handed to the transactional connection below.
			_deviceQueue = new CommunicationQueue(bluetoothGattAdapter.ToString(), _logger).Start(); //Our queue for the device
			var deviceConnection = new TransactionalBluetoothDeviceConnection(_connection, _deviceQueue);
			var commandExecutionStrategy = new WirelessControlStructureCommandExecution();
			var statusBuffer = new StatusBuffer(new byte[] { 0, 1 });
			var refreshStatusCommand = new WirelessRefreshStatusCommand();
			var identifyCommand = IdentifyCommandFactory.Common.CreateIdentifyCommandFor(deviceConnection);

			if (identifyCommand == null)
				throw new System.InvalidOperationException("Could not create IIdentifyCommand; something is terribly wrong.");

			var checksumCommand = new NoSsiChecksumSupport();
			var startDataCollectionCommand = new StartRealTimeDataCollectionCommand(commandExecutionStrategy, 15);
			var stopDataCollectionCommand = new StopRealTimeDataCollectionCommand(commandExecutionStrategy, 16);
			var readRealTimeDataCommand = new WirelessReadRealTimeDataCommand();

			// Start and stop go through refreshStatusCommand.WrapActionWithRefresh, while reads
			// are passed in unwrapped; the buffer size is RealTimeDataBufferSize (128).
			var realTimeDataAccess = new RealTimeDataAccess(
				refreshStatusCommand.WrapActionWithRefresh(startDataCollectionCommand.StartRealTimeDataCollection),
				refreshStatusCommand.WrapActionWithRefresh(stopDataCollectionCommand.StopRealTimeDataCollection),
				readRealTimeDataCommand.ReadRealTimeData,
				RealTimeDataBufferSize);

			// One instance is shared by the buffer-length object and the per-device list, so both
			// use the same 0x0001 status bit.
			var realTimeDataActiveStatus = new RealTimeDataActiveStatusBufferFlag(0x0001);

			var modifiedRangesWriteStrategy = new ModifiedRangesWriteStrategy();
			// A supplied override replaces the whole default set. The gap-eliminating write
			// strategy reuses the same ModifiedRangesWriteStrategy instance and the same 1 + 64 =
			// 65 value as GapEliminatingReadStrategy below.
			var defaultWriteStrategies = _writeStrategiesCollectionOverride ??
										new SupportedWriteStrategiesCollection(
											modifiedRangesWriteStrategy,
											new SpecificLocationsWriteStrategy(),
											new SmallestRangeWriteStrategy(),
											new GapEliminatingWriteStrategy(modifiedRangesWriteStrategy, 1 + 64));
			var commandFormattingStrategy = new WirelessSlaveCommandFormattingStrategy();

			// Combines the V2 capabilities command with radio formatting and the radio map, so one
			// object answers for both masks. It sits in availableCommands and is queried at the
			// end for the capability set.
			var supportedCapabilitiesCommand = new GetRadioInclusiveCapabilitiesCommand(
				new SsiGetCapabilitiesCommandV2(_bitFlagToCapabilityDictionary),
				new WirelessRadioCommandFormattingStrategy(),
				_bitFlagToRadioCapabilityDictionary);

			// Shared helpers: they are resolved together with the per-device list but are not
			// passed into the returned collection.
			var availableCommands = new List<object>
			{
				statusBuffer,
				commandExecutionStrategy,
				readRealTimeDataCommand,
				supportedCapabilitiesCommand,
				checksumCommand,
				_logger
			};

			// Everything in this list, including the conditional additions below, becomes the
			// returned command collection.
			var perDeviceDependencies = new List<object>
			{
				deviceConnection,
				new RealTimeDataDependentProtocolBufferLength(SsiBufferSize,
						realTimeDataAccess,
						realTimeDataActiveStatus)
					.LimitBufferSizeDueToConnection(deviceConnection),
				new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
				identifyCommand,
				new CommonFirmwareConfigurationCommandV2(),
				new CommonFirmwareVersionCommandV2(Capability.SendFirmwareVersion),
				new WirelessReinitializeCommand(),
				new GaltetoChipIdentificationCommand(),
				new WirelessEchoCommandV2(),
				realTimeDataAccess,
				refreshStatusCommand,
				new CommonReadCommand(commandFormattingStrategy),
				new CommonWriteCommand(commandFormattingStrategy),
				new RetryOnChecksumExceptionReadCommand(new CommonReadAndVerifyDataCommand(), 3),
				new RetryOnChecksumExceptionWriteCommand(new CommonWriteAndVerifyDataCommand(), 3),
				new CommonRebootCommand(),
				new CommonCalculateChecksumCommandV2(commandFormattingStrategy),
				new CommonDspRunningStatusToggle(6),
				new WirelessCallSubprogramCommand(),
				new CommonMutedStatusToggle(8),
				new SetFittingSessionStatusCommand(
					new[] { FittingSessionType.None, FittingSessionType.PC },
						pcStatusBit: 0x1000),
				new CommonLegacyRefreshMemoryCommand(10),
				new CopyMemoryCommand(new CopyMemoryStructureFormattingStrategyV2(), new WirelessCopyMemoryExecutionStrategy()),
				new SetParametersCommand(
					new GaltetoSetParametersCommandFormattingStrategy(new WirelessSetParametersSlaveCommandFormattingStrategy()),
					int.MaxValue
				),
				new GetReceiverIdCommand(),
				new RadioEnabledStatusToggleV2(),
				new CommonUserInterfaceEnabledStatusToggle(0x21),
				realTimeDataActiveStatus,
				new SubprogramRunningStatusBufferFlag(0x0020),
				new HasWriteErrorOccurredStatusBufferFlag(0x0040),
				new ImageBootableStatusBufferFlag(0x0080),
				new WirelessBusyStatus(),
				new IndicatorPlayingStatusBufferFlag(0x0002),
				new NewReceiverIdAvailableStatusBufferFlag(0x8000),
				defaultWriteStrategies,
				new GapEliminatingReadStrategy(1 + 64),
				new TeslaRadioChannelTrimAndTuneCommand(),
				new TeslaWssiTransmitWhitenedZerosCommand(),
				new PlayContinuousWaveToneCommand(),
				new TeslaWssiTransmitModulationPatternCommand(),
				new RssiTestCommand(),
				new WirelessGetRssiTestResultsCommand(),
				new CommonSwapEepromAndRamCommand()
			};

			// Ids are compared as integers. With the ids noted in the switch above, 73 and upwards
			// get this command and ILEAR1 (71) does not.
			if (_applicationId > ApplicationKnownIds.ILEAR1) // Ilear and below don't support this command by default
			{
				perDeviceDependencies.Add(new AbortFeedbackCancellerCommand(14));
			}

			// Ange1 gets tone and indicator-playback commands and gives status bits 0x0004 and
			// 0x0010 different meanings from the else branch, consistent with the capability remap
			// in the constructor.
			if (_applicationId == ApplicationKnownIds.Ange1)
			{
				perDeviceDependencies.Add(new StopToneCommand());
				perDeviceDependencies.Add(new StartToneCommand());
				perDeviceDependencies.Add(new StopIndicatorCommand());
				perDeviceDependencies.Add(new WirelessPlayIndicatorCommandV3(false));
				perDeviceDependencies.Add(new ToneGenerationActiveStatusBufferFlag(0x0004));
				perDeviceDependencies.Add(new IndicatorPlaybackActiveStatusBufferFlag(0x0010));
			}
			else
			{
				perDeviceDependencies.Add(new CommonStopToneSequenceCommand(13));
				perDeviceDependencies.Add(new CommonRawStartToneSequenceCommand());
				perDeviceDependencies.Add(new ToneSequencePlayingStatusBufferFlag(0x0010));
				perDeviceDependencies.Add(new SineGeneratorActiveStatusBufferFlag(0x0004));
				perDeviceDependencies.Add(new SineGeneratorCommandV2(true, 11, 16));
				// Ouch1 gets the V2 play-indicator command and every other non-Ange1 id gets V1.
				// The cast gives the conditional expression a common IPlayIndicatorCommand type.
				perDeviceDependencies.Add(_applicationId != ApplicationKnownIds.Ouch1 ? (IPlayIndicatorCommand)new WirelessPlayIndicatorCommandV1(false) : new WirelessPlayIndicatorCommandV2(false));
			}

			// Resolution covers both lists and runs before GetCapabilities is called on the
			// capabilities command below.
			DependencyResolver.Resolve(perDeviceDependencies.Concat(availableCommands), logger: _logger);

			// The reported capabilities are read once here and passed to the collection together
			// with the per-device objects only.
			return new CapabilityConstrainedCommandCollection(supportedCapabilitiesCommand.GetCapabilities(), _logger, perDeviceDependencies.ToArray());
		}

		protected override void Dispose(bool disposing)
		{
			// Makes repeat calls no-ops. The queue is null if CreateCommandSet never ran, which is
			// why the null-conditional call is used.
			if (_disposed) return;
			_disposed = true;
			_deviceQueue?.Dispose();
		}
	}
}
