/*
 * Maps a fixed 72-byte block of 36 consecutive 16-bit counters onto a WirelessStatistics object
 * and back. Each counter has its own IntegerParameterDefinition. DecodeValue reads every counter
 * from one buffer and narrows it to ushort. EncodeValue turns every property back into buffer
 * segments and joins them in ascending offset order. QuantizeValue chains the two, so a value
 * comes back as it would after being written and read again. A single shared instance is reached
 * through the static Common property.
 */
using System;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless
{
	public class WirelessStatisticsParameterDefinition1 : ParameterDefinition<SSI.Wired.WirelessStatistics>
	{
		/// <summary>
		/// Backing field for Common; it stays null until it is passed by reference to
		/// ThreadSafe.LazyInit on a read of Common.
		/// </summary>
		static WirelessStatisticsParameterDefinition1 _common;
		/// <summary>
		/// The new modifier hides the base class's Common member, so reading Common through this
		/// type returns this definition, typed as the generic base.
		/// </summary>
		public new static ParameterDefinition<SSI.Wired.WirelessStatistics> Common => ThreadSafe.LazyInit(ref _common);

		/// <summary>
		/// MinValue, MaxValue and DefaultValue each build a fresh WirelessStatistics on every read,
		/// so changing a returned object never affects later reads. No per-counter bounds are set
		/// here; the limits live in each counter's own definition below.
		/// </summary>
		public override SSI.Wired.WirelessStatistics MinValue => new SSI.Wired.WirelessStatistics();
		public override SSI.Wired.WirelessStatistics MaxValue => new SSI.Wired.WirelessStatistics();
		public override SSI.Wired.WirelessStatistics DefaultValue => new SSI.Wired.WirelessStatistics();
		/// <summary>
		/// The whole statistics record counts as a single element, even though it spans 36
		/// counters.
		/// </summary>
		public override int ElementCount => 1;

		/// <summary>
		/// The first constructor argument runs 0, 2, 4 … 70 down this list, one step of 2 per
		/// counter, so 36 counters × 2 bytes gives the 72 of ByteSize. The last two arguments, 0
		/// and 0xffff, cover exactly the ushort range 0 to 65535. A counter added or moved here
		/// needs matching entries in DecodeValue and EncodeValue and an updated ByteSize.
		/// </summary>
		readonly IntegerParameterDefinition _broadcast = new IntegerParameterDefinition(0, 0, 0xffff);
		readonly IntegerParameterDefinition _unicast = new IntegerParameterDefinition(2, 0, 0xffff);
		readonly IntegerParameterDefinition _packetsRecvd = new IntegerParameterDefinition(4, 0, 0xffff);
		readonly IntegerParameterDefinition _badPayload = new IntegerParameterDefinition(6, 0, 0xffff);
		readonly IntegerParameterDefinition _wimErrors = new IntegerParameterDefinition(8, 0, 0xffff);
		readonly IntegerParameterDefinition _dupes = new IntegerParameterDefinition(10, 0, 0xffff);
		readonly IntegerParameterDefinition _uniquePackets = new IntegerParameterDefinition(12, 0, 0xffff);
		readonly IntegerParameterDefinition _outOfOrder = new IntegerParameterDefinition(14, 0, 0xffff);
		readonly IntegerParameterDefinition _messagesRecvd = new IntegerParameterDefinition(16, 0, 0xffff);
		readonly IntegerParameterDefinition _echo = new IntegerParameterDefinition(18, 0, 0xffff);
		readonly IntegerParameterDefinition _readSetup = new IntegerParameterDefinition(20, 0, 0xffff);
		readonly IntegerParameterDefinition _read = new IntegerParameterDefinition(22, 0, 0xffff);
		readonly IntegerParameterDefinition _unknownHac = new IntegerParameterDefinition(24, 0, 0xffff);
		readonly IntegerParameterDefinition _immediate = new IntegerParameterDefinition(26, 0, 0xffff);
		readonly IntegerParameterDefinition _discovery = new IntegerParameterDefinition(28, 0, 0xffff);
		readonly IntegerParameterDefinition _channelChange = new IntegerParameterDefinition(30, 0, 0xffff);
		readonly IntegerParameterDefinition _resync = new IntegerParameterDefinition(32, 0, 0xffff);
		readonly IntegerParameterDefinition _unknownMmp = new IntegerParameterDefinition(34, 0, 0xffff);
		readonly IntegerParameterDefinition _packetsTransmitted = new IntegerParameterDefinition(36, 0, 0xffff);
		readonly IntegerParameterDefinition _csmaTimeouts = new IntegerParameterDefinition(38, 0, 0xffff);
		readonly IntegerParameterDefinition _messagesTransmitted = new IntegerParameterDefinition(40, 0, 0xffff);
		readonly IntegerParameterDefinition _ackTimeouts = new IntegerParameterDefinition(42, 0, 0xffff);
		readonly IntegerParameterDefinition _writeWithSetup = new IntegerParameterDefinition(44, 0, 0xffff);
		readonly IntegerParameterDefinition _writeWithResp = new IntegerParameterDefinition(46, 0, 0xffff);
		readonly IntegerParameterDefinition _writeWithStatus = new IntegerParameterDefinition(48, 0, 0xffff);
		readonly IntegerParameterDefinition _sendStatus = new IntegerParameterDefinition(50, 0, 0xffff);
		readonly IntegerParameterDefinition _dwellActive = new IntegerParameterDefinition(52, 0, 0xffff);
		readonly IntegerParameterDefinition _dwellFirst = new IntegerParameterDefinition(54, 0, 0xffff);
		readonly IntegerParameterDefinition _dwellSecond = new IntegerParameterDefinition(56, 0, 0xffff);
		readonly IntegerParameterDefinition _awaitChange = new IntegerParameterDefinition(58, 0, 0xffff);
		readonly IntegerParameterDefinition _sleep = new IntegerParameterDefinition(60, 0, 0xffff);
		readonly IntegerParameterDefinition _maints = new IntegerParameterDefinition(62, 0, 0xffff);
		readonly IntegerParameterDefinition _hacIgnored = new IntegerParameterDefinition(64, 0, 0xffff);
		readonly IntegerParameterDefinition _unexpectedExtended = new IntegerParameterDefinition(66, 0, 0xffff);
		readonly IntegerParameterDefinition _transactionRestarts = new IntegerParameterDefinition(68, 0, 0xffff);
		readonly IntegerParameterDefinition _unexpectedAcks = new IntegerParameterDefinition(70, 0, 0xffff);

		/// <summary>
		/// Each counter is decoded from the same memory by its own definition, which carries its
		/// own offset, so the order of the initializer entries does not change the result. The
		/// outOfRange callback is passed to every counter, so it can be called once for each
		/// counter that falls outside its range. Each decoded integer is cast to ushort; for a
		/// value within 0 to 0xffff the cast keeps it unchanged, for example 1234 stays 1234.
		/// </summary>
		public override SSI.Wired.WirelessStatistics DecodeValue (IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
		{
			return new SSI.Wired.WirelessStatistics {
				BroadcastPacketsReceived = (ushort)_broadcast.DecodeValue(memory, outOfRange),
				UnicastPacketsReceived = (ushort)_unicast.DecodeValue(memory, outOfRange),
				PacketsReceived = (ushort)_packetsRecvd.DecodeValue(memory, outOfRange),
				PacketsReceivedWithUncorrectablePayload = (ushort)_badPayload.DecodeValue(memory, outOfRange),
				WimReceiveErrors = (ushort)_wimErrors.DecodeValue(memory, outOfRange),
				DuplicatePacketsReceived = (ushort)_dupes.DecodeValue(memory, outOfRange),
				UniquePacketsReceived = (ushort)_uniquePackets.DecodeValue(memory, outOfRange),
				OutOfOrderPacketsReceived = (ushort)_outOfOrder.DecodeValue(memory, outOfRange),
				MessagesReceived = (ushort)_messagesRecvd.DecodeValue(memory, outOfRange),
				EchoMessagesProcessed = (ushort)_echo.DecodeValue(memory, outOfRange),
				ReadSetupMessagesProcessed = (ushort)_readSetup.DecodeValue(memory, outOfRange),
				ReadMessagesProcessed = (ushort)_read.DecodeValue(memory, outOfRange),
				UnknownHacMessagesProcessed = (ushort)_unknownHac.DecodeValue(memory, outOfRange),
				UniversalImmSsiHacMessagesProcessed = (ushort)_immediate.DecodeValue(memory, outOfRange),
				MmpDiscoveryMessagesProcessed = (ushort)_discovery.DecodeValue(memory, outOfRange),
				MmpChannelChangeMessagesProcessed = (ushort)_channelChange.DecodeValue(memory, outOfRange),
				MmpLinkResyncMessagesProcessed = (ushort)_resync.DecodeValue(memory, outOfRange),
				UnknownMmpMessagesProcessed = (ushort)_unknownMmp.DecodeValue(memory, outOfRange),
				PacketsTransmitted = (ushort)_packetsTransmitted.DecodeValue(memory, outOfRange),
				CsmaTimeouts = (ushort)_csmaTimeouts.DecodeValue(memory, outOfRange),
				MessagesTransmitted = (ushort)_messagesTransmitted.DecodeValue(memory, outOfRange),
				AckTimeouts = (ushort)_ackTimeouts.DecodeValue(memory, outOfRange),
				WriteWithSetupMessagesProcessed = (ushort)_writeWithSetup.DecodeValue(memory, outOfRange),
				WriteWithResponseMessagesProcessed = (ushort)_writeWithResp.DecodeValue(memory, outOfRange),
				WriteWithStatusMessagesProcessed = (ushort)_writeWithStatus.DecodeValue(memory, outOfRange),
				WirelessSendStatusMessagesProcessed = (ushort)_sendStatus.DecodeValue(memory, outOfRange),
				DwellTimeoutOnActiveChannel = (ushort)_dwellActive.DecodeValue(memory, outOfRange),
				DwellTimeoutOnFirstAlternateChannel = (ushort)_dwellFirst.DecodeValue(memory, outOfRange),
				DwellTimeoutOnSecondAlternateChannel = (ushort)_dwellSecond.DecodeValue(memory, outOfRange),
				AwaitTimeoutDuringChannelChanges = (ushort)_awaitChange.DecodeValue(memory, outOfRange),
				SleepMetric = (ushort)_sleep.DecodeValue(memory, outOfRange),
				MmpConnectionMaintenanceMessagesProcessed = (ushort)_maints.DecodeValue(memory, outOfRange),
				HacPacketsIgnored = (ushort)_hacIgnored.DecodeValue(memory, outOfRange),
				UnexpectedExtendedMessages = (ushort)_unexpectedExtended.DecodeValue(memory, outOfRange),
				TransactionRestarts = (ushort)_transactionRestarts.DecodeValue(memory, outOfRange),
				UnexpectedAcks = (ushort)_unexpectedAcks.DecodeValue(memory, outOfRange)
			};
		}

		/// <summary>
		/// The segments of the first counter (offset 0) are followed by those of the others in the
		/// same order as their offsets, 2 through 70, and the combined sequence is turned into an
		/// array. The ushort properties widen to the integer definitions' input without loss, and
		/// outOfRange is passed to every counter's encoder.
		/// </summary>
		public override IBufferSegment[] EncodeValue (SSI.Wired.WirelessStatistics value, OutOfRangeCallback outOfRange)
		{
			return _broadcast.EncodeValue(value.BroadcastPacketsReceived, outOfRange)
				.Concat(
					_unicast.EncodeValue(value.UnicastPacketsReceived, outOfRange),
					_packetsRecvd.EncodeValue(value.PacketsReceived, outOfRange),
					_badPayload.EncodeValue(value.PacketsReceivedWithUncorrectablePayload, outOfRange),
					_wimErrors.EncodeValue(value.WimReceiveErrors, outOfRange),
					_dupes.EncodeValue(value.DuplicatePacketsReceived, outOfRange),
					_uniquePackets.EncodeValue(value.UniquePacketsReceived, outOfRange),
					_outOfOrder.EncodeValue(value.OutOfOrderPacketsReceived, outOfRange),
					_messagesRecvd.EncodeValue(value.MessagesReceived, outOfRange),
					_echo.EncodeValue(value.EchoMessagesProcessed, outOfRange),
					_readSetup.EncodeValue(value.ReadSetupMessagesProcessed, outOfRange),
					_read.EncodeValue(value.ReadMessagesProcessed, outOfRange),
					_unknownHac.EncodeValue(value.UnknownHacMessagesProcessed, outOfRange),
					_immediate.EncodeValue(value.UniversalImmSsiHacMessagesProcessed, outOfRange),
					_discovery.EncodeValue(value.MmpDiscoveryMessagesProcessed, outOfRange),
					_channelChange.EncodeValue(value.MmpChannelChangeMessagesProcessed, outOfRange),
					_resync.EncodeValue(value.MmpLinkResyncMessagesProcessed, outOfRange),
					_unknownMmp.EncodeValue(value.UnknownMmpMessagesProcessed, outOfRange),
					_packetsTransmitted.EncodeValue(value.PacketsTransmitted, outOfRange),
					_csmaTimeouts.EncodeValue(value.CsmaTimeouts, outOfRange),
					_messagesTransmitted.EncodeValue(value.MessagesTransmitted, outOfRange),
					_ackTimeouts.EncodeValue(value.AckTimeouts, outOfRange),
					_writeWithSetup.EncodeValue(value.WriteWithSetupMessagesProcessed, outOfRange),
					_writeWithResp.EncodeValue(value.WriteWithResponseMessagesProcessed, outOfRange),
					_writeWithStatus.EncodeValue(value.WriteWithStatusMessagesProcessed, outOfRange),
					_sendStatus.EncodeValue(value.WirelessSendStatusMessagesProcessed, outOfRange),
					_dwellActive.EncodeValue(value.DwellTimeoutOnActiveChannel, outOfRange),
					_dwellFirst.EncodeValue(value.DwellTimeoutOnFirstAlternateChannel, outOfRange),
					_dwellSecond.EncodeValue(value.DwellTimeoutOnSecondAlternateChannel, outOfRange),
					_awaitChange.EncodeValue(value.AwaitTimeoutDuringChannelChanges, outOfRange),
					_sleep.EncodeValue(value.SleepMetric, outOfRange),
					_maints.EncodeValue(value.MmpConnectionMaintenanceMessagesProcessed, outOfRange),
					_hacIgnored.EncodeValue(value.HacPacketsIgnored, outOfRange),
					_unexpectedExtended.EncodeValue(value.UnexpectedExtendedMessages, outOfRange),
					_transactionRestarts.EncodeValue(value.TransactionRestarts, outOfRange),
					_unexpectedAcks.EncodeValue(value.UnexpectedAcks, outOfRange)
				).ToArray();
		}

		/// <summary>
		/// Round-trips the value through its encoded form, so the result holds exactly what
		/// DecodeValue reads back from EncodeValue's segments. The same callback is used for both
		/// steps, so it may fire during encoding, decoding or both.
		/// </summary>
		public override SSI.Wired.WirelessStatistics QuantizeValue (SSI.Wired.WirelessStatistics value, OutOfRangeCallback outOfRangeCallback)
		{
			// Wraps the freshly encoded segments in an array-backed buffer so that DecodeValue can
			// read each counter back at its offset without touching any real device memory.
			var mem = new ArrayBackedRandomAccessBuffer(EncodeValue(value, outOfRangeCallback));
			return DecodeValue(mem, outOfRangeCallback);
		}

		/// <summary>
		/// The block starts at offset 0 of the memory it is decoded from, which matches the first
		/// counter's offset of 0.
		/// </summary>
		public override int ByteOffset => 0;
		/// <summary>
		/// Must equal the last counter's offset plus its width: 70 + 2 = 72.
		/// </summary>
		public override int ByteSize => 72;
		/// <summary>
		/// Two bytes per word, the same width as each counter and the same step as between
		/// consecutive counter offsets.
		/// </summary>
		public override int WordByteSize => 2;

		/// <summary>
		/// Converting an arbitrary object to WirelessStatistics is not offered by this definition;
		/// every call throws NotSupportedException whatever is passed, including null.
		/// </summary>
		public override SSI.Wired.WirelessStatistics Cast (object obj)
		{
			throw new NotSupportedException();
		}
	}
}
