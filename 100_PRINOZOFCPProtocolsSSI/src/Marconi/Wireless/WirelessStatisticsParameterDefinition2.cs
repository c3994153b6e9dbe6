/*
 * Reads and writes a fixed 38-byte block of wireless counters as a single WirelessStatistics
 * value. Each counter has its own IntegerParameterDefinition field: two 2-byte counters come
 * first, then one-byte counters. DecodeValue builds the value field by field from a buffer.
 * EncodeValue produces buffer segments in the same field order. QuantizeValue chains the two, so
 * any value passes through each field's range rules before it comes back. A single shared instance
 * is exposed through Common.
 */
using System;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless
{
	using static ThreadSafe;

	/// <summary>
	/// Composite definition whose byte layout is spelled out entirely by the field definitions
	/// below. DecodeValue, EncodeValue and ByteSize must change together whenever a counter is
	/// added or moved.
	/// </summary>
	public class WirelessStatisticsParameterDefinition2 : ParameterDefinition<WirelessStatistics>
	{
		/// <summary>
		/// First two-byte counter, with a range of 0 to 0xFFFF. Its byte-order argument is the
		/// negation of BitConverter.IsLittleEndian, so it is false on little-endian hosts and true
		/// on big-endian ones.
		/// </summary>
		private readonly IntegerParameterDefinition _packetsRecvd = new IntegerParameterDefinition(0, 0, 0xFFFF, false, 0, 2, 65535u, !BitConverter.IsLittleEndian, false, 16, null);

		/// <summary>
		/// Second two-byte counter. Its leading argument is 2, directly after the first counter, so
		/// the one-byte counters start at 4.
		/// </summary>
		private readonly IntegerParameterDefinition _packetsTransmitted = new IntegerParameterDefinition(2, 0, 0xFFFF, false, 0, 2, 65535u, !BitConverter.IsLittleEndian, false, 16, null);

		/// <summary>
		/// From here each counter is one byte wide with a 0–255 range. Its leading argument is one
		/// past the previous field's, so no two counters overlap.
		/// </summary>
		private readonly IntegerParameterDefinition _broadcast = new IntegerParameterDefinition(4, 0, 255, false, 0, 1, 65535u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _unicast = new IntegerParameterDefinition(5, 0, 255, false, 0, 1, 65535u, !BitConverter.IsLittleEndian, false, 8, null);

		/// <summary>
		/// The remaining one-byte counters repeat this pattern. Only the leading argument changes,
		/// rising by one per field.
		/// </summary>
		private readonly IntegerParameterDefinition _badPayload = new IntegerParameterDefinition(6, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _wimErrors = new IntegerParameterDefinition(7, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _dupes = new IntegerParameterDefinition(8, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _uniquePackets = new IntegerParameterDefinition(9, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _outOfOrder = new IntegerParameterDefinition(10, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _messagesRecvd = new IntegerParameterDefinition(11, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _echo = new IntegerParameterDefinition(12, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _readSetup = new IntegerParameterDefinition(13, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _read = new IntegerParameterDefinition(14, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _unknownHac = new IntegerParameterDefinition(15, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _immediate = new IntegerParameterDefinition(16, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _discovery = new IntegerParameterDefinition(17, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _channelChange = new IntegerParameterDefinition(18, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _resync = new IntegerParameterDefinition(19, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _unknownMmp = new IntegerParameterDefinition(20, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _csmaTimeouts = new IntegerParameterDefinition(21, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _messagesTransmitted = new IntegerParameterDefinition(22, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _ackTimeouts = new IntegerParameterDefinition(23, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _writeWithSetup = new IntegerParameterDefinition(24, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _writeWithResp = new IntegerParameterDefinition(25, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _writeWithStatus = new IntegerParameterDefinition(26, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _sendStatus = new IntegerParameterDefinition(27, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _dwellActive = new IntegerParameterDefinition(28, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _dwellFirst = new IntegerParameterDefinition(29, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _dwellSecond = new IntegerParameterDefinition(30, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _awaitChange = new IntegerParameterDefinition(31, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _sleep = new IntegerParameterDefinition(32, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _maints = new IntegerParameterDefinition(33, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _hacIgnored = new IntegerParameterDefinition(34, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _unexpectedExtended = new IntegerParameterDefinition(35, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		private readonly IntegerParameterDefinition _transactionRestarts = new IntegerParameterDefinition(36, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		/// <summary>
		/// Last counter, with leading argument 37. This makes the block 2 + 2 + 34 × 1 = 38 bytes,
		/// the figure ByteSize reports.
		/// </summary>
		private readonly IntegerParameterDefinition _unexpectedAcks = new IntegerParameterDefinition(37, 0, 255, false, 0, 1, 255u, !BitConverter.IsLittleEndian, false, 8, null);

		/// <summary>
		/// Backing store for Common. It stays null until the first read of Common.
		/// </summary>
		private static WirelessStatisticsParameterDefinition2 _common;
		/// <summary>
		/// Created on first access through LazyInit and cached in _common, so every later read
		/// returns the same definition object.
		/// </summary>
		public static ParameterDefinition<WirelessStatistics> Common => LazyInit(ref _common);

		/// <summary>
		/// MinValue, MaxValue and DefaultValue are all a freshly constructed WirelessStatistics,
		/// built anew on each access. No per-counter limits are expressed at this level; ranges
		/// live in the individual field definitions.
		/// </summary>
		public override WirelessStatistics MinValue => new WirelessStatistics();

		public override WirelessStatistics MaxValue => new WirelessStatistics();

		public override WirelessStatistics DefaultValue => new WirelessStatistics();

		/// <summary>
		/// The whole 38-byte block counts as one element, not one element per counter.
		/// </summary>
		public override int ElementCount => 1;

		/// <summary>
		/// Each counter is read by its own field definition, which carries its own position, width
		/// and byte order. The initializer order therefore mirrors the layout but does not decide
		/// where a value is read from. The explicit ushort casts keep the low 16 bits in the
		/// default unchecked context. With the maximums of 0xFFFF and 255 used here, in-range
		/// values arrive unchanged. outOfRange is passed to every field, so it may be invoked once
		/// per counter.
		/// </summary>
		public override WirelessStatistics DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) =>
			new WirelessStatistics
			{
				PacketsReceived = (ushort) _packetsRecvd.DecodeValue(memory, outOfRange),
				PacketsTransmitted = (ushort) _packetsTransmitted.DecodeValue(memory, outOfRange),
				BroadcastPacketsReceived = (ushort) _broadcast.DecodeValue(memory, outOfRange),
				UnicastPacketsReceived = (ushort) _unicast.DecodeValue(memory, outOfRange),
				PacketsReceivedWithUncorrectablePayload = (ushort) _badPayload.DecodeValue(memory, outOfRange),
				WimReceiveErrors = (ushort) _wimErrors.DecodeValue(memory, outOfRange),
				DuplicatePacketsReceived = (ushort) _dupes.DecodeValue(memory, outOfRange),
				UniquePacketsReceived = (ushort) _uniquePackets.DecodeValue(memory, outOfRange),
				OutOfOrderPacketsReceived = (ushort) _outOfOrder.DecodeValue(memory, outOfRange),
				MessagesReceived = (ushort) _messagesRecvd.DecodeValue(memory, outOfRange),
				EchoMessagesProcessed = (ushort) _echo.DecodeValue(memory, outOfRange),
				ReadSetupMessagesProcessed = (ushort) _readSetup.DecodeValue(memory, outOfRange),
				ReadMessagesProcessed = (ushort) _read.DecodeValue(memory, outOfRange),
				UnknownHacMessagesProcessed = (ushort) _unknownHac.DecodeValue(memory, outOfRange),
				UniversalImmSsiHacMessagesProcessed = (ushort) _immediate.DecodeValue(memory, outOfRange),
				MmpDiscoveryMessagesProcessed = (ushort) _discovery.DecodeValue(memory, outOfRange),
				MmpChannelChangeMessagesProcessed = (ushort) _channelChange.DecodeValue(memory, outOfRange),
				MmpLinkResyncMessagesProcessed = (ushort) _resync.DecodeValue(memory, outOfRange),
				UnknownMmpMessagesProcessed = (ushort) _unknownMmp.DecodeValue(memory, outOfRange),
				CsmaTimeouts = (ushort) _csmaTimeouts.DecodeValue(memory, outOfRange),
				MessagesTransmitted = (ushort) _messagesTransmitted.DecodeValue(memory, outOfRange),
				AckTimeouts = (ushort) _ackTimeouts.DecodeValue(memory, outOfRange),
				WriteWithSetupMessagesProcessed = (ushort) _writeWithSetup.DecodeValue(memory, outOfRange),
				WriteWithResponseMessagesProcessed = (ushort) _writeWithResp.DecodeValue(memory, outOfRange),
				WriteWithStatusMessagesProcessed = (ushort) _writeWithStatus.DecodeValue(memory, outOfRange),
				WirelessSendStatusMessagesProcessed = (ushort) _sendStatus.DecodeValue(memory, outOfRange),
				DwellTimeoutOnActiveChannel = (ushort) _dwellActive.DecodeValue(memory, outOfRange),
				DwellTimeoutOnFirstAlternateChannel = (ushort) _dwellFirst.DecodeValue(memory, outOfRange),
				DwellTimeoutOnSecondAlternateChannel = (ushort) _dwellSecond.DecodeValue(memory, outOfRange),
				AwaitTimeoutDuringChannelChanges = (ushort) _awaitChange.DecodeValue(memory, outOfRange),
				SleepMetric = (ushort) _sleep.DecodeValue(memory, outOfRange),
				MmpConnectionMaintenanceMessagesProcessed = (ushort) _maints.DecodeValue(memory, outOfRange),
				HacPacketsIgnored = (ushort) _hacIgnored.DecodeValue(memory, outOfRange),
				UnexpectedExtendedMessages = (ushort) _unexpectedExtended.DecodeValue(memory, outOfRange),
				TransactionRestarts = (ushort) _transactionRestarts.DecodeValue(memory, outOfRange),
				UnexpectedAcks = (ushort) _unexpectedAcks.DecodeValue(memory, outOfRange)
			};

		/// <summary>
		/// Encodes each counter with its own definition and joins the resulting segments with the
		/// multi-argument Concat extension, then materializes them with ToArray. The segment order
		/// matches the field order in DecodeValue, and a counter left out here would be absent from
		/// the output while still being read on decode. Each field applies its own range check, so
		/// one bad counter reports through outOfRange without stopping the others.
		/// </summary>
		public override IBufferSegment[] EncodeValue(WirelessStatistics value, OutOfRangeCallback outOfRange) =>
			_packetsRecvd.EncodeValue(value.PacketsReceived, outOfRange).Concat(
				_packetsTransmitted.EncodeValue(value.PacketsTransmitted, outOfRange), _broadcast.EncodeValue(value.BroadcastPacketsReceived, outOfRange),
				_unicast.EncodeValue(value.UnicastPacketsReceived, outOfRange), _badPayload.EncodeValue(value.PacketsReceivedWithUncorrectablePayload, outOfRange),
				_wimErrors.EncodeValue(value.WimReceiveErrors, outOfRange), _dupes.EncodeValue(value.DuplicatePacketsReceived, outOfRange),
				_uniquePackets.EncodeValue(value.UniquePacketsReceived, outOfRange), _outOfOrder.EncodeValue(value.OutOfOrderPacketsReceived, outOfRange),
				_messagesRecvd.EncodeValue(value.MessagesReceived, outOfRange), _echo.EncodeValue(value.EchoMessagesProcessed, outOfRange),
				_readSetup.EncodeValue(value.ReadSetupMessagesProcessed, outOfRange), _read.EncodeValue(value.ReadMessagesProcessed, outOfRange),
				_unknownHac.EncodeValue(value.UnknownHacMessagesProcessed, outOfRange), _immediate.EncodeValue(value.UniversalImmSsiHacMessagesProcessed, outOfRange),
				_discovery.EncodeValue(value.MmpDiscoveryMessagesProcessed, outOfRange),
				_channelChange.EncodeValue(value.MmpChannelChangeMessagesProcessed, outOfRange), _resync.EncodeValue(value.MmpLinkResyncMessagesProcessed, outOfRange),
				_unknownMmp.EncodeValue(value.UnknownMmpMessagesProcessed, outOfRange), _csmaTimeouts.EncodeValue(value.CsmaTimeouts, outOfRange),
				_messagesTransmitted.EncodeValue(value.MessagesTransmitted, outOfRange), _ackTimeouts.EncodeValue(value.AckTimeouts, outOfRange),
				_writeWithSetup.EncodeValue(value.WriteWithSetupMessagesProcessed, outOfRange), _writeWithResp.EncodeValue(value.WriteWithResponseMessagesProcessed, outOfRange),
				_writeWithStatus.EncodeValue(value.WriteWithStatusMessagesProcessed, outOfRange), _sendStatus.EncodeValue(value.WirelessSendStatusMessagesProcessed, outOfRange),
				_dwellActive.EncodeValue(value.DwellTimeoutOnActiveChannel, outOfRange), _dwellFirst.EncodeValue(value.DwellTimeoutOnFirstAlternateChannel, outOfRange),
				_dwellSecond.EncodeValue(value.DwellTimeoutOnSecondAlternateChannel, outOfRange), _awaitChange.EncodeValue(value.AwaitTimeoutDuringChannelChanges, outOfRange),
				_sleep.EncodeValue(value.SleepMetric, outOfRange), _maints.EncodeValue(value.MmpConnectionMaintenanceMessagesProcessed, outOfRange),
				_hacIgnored.EncodeValue(value.HacPacketsIgnored, outOfRange), _unexpectedExtended.EncodeValue(value.UnexpectedExtendedMessages, outOfRange),
				_transactionRestarts.EncodeValue(value.TransactionRestarts, outOfRange), _unexpectedAcks.EncodeValue(value.UnexpectedAcks, outOfRange)).ToArray();

		/// <summary>
		/// Normalizes a value by a full round trip through the wire format. The callback is applied
		/// first during encoding, then again during decoding.
		/// </summary>
		public override WirelessStatistics QuantizeValue(WirelessStatistics value, OutOfRangeCallback outOfRangeCallback)
		{
			// The encoded segments become an in-memory buffer, so decoding needs no device or
			// external memory.
			var memoryModel = new ArrayBackedRandomAccessBuffer(EncodeValue(value, outOfRangeCallback));
			// Decoding the buffer just built means the result holds exactly what the block can
			// represent. For example, a PacketsReceived of 1234 fits its 16-bit field and comes
			// back as 1234. A one-byte counter set above 255 cannot be stored as given; it is
			// reported to the callback during encoding, and the returned value holds whatever that
			// byte then decodes to.
			return DecodeValue(memoryModel, outOfRangeCallback);
		}

		/// <summary>
		/// The block starts at the beginning of its buffer. The field definitions count their
		/// positions from 0 upward to match this.
		/// </summary>
		public override int ByteOffset => 0;

		/// <summary>
		/// Must equal the span covered by the fields: two 2-byte counters plus 34 one-byte
		/// counters, ending at position 37.
		/// </summary>
		public override int ByteSize => 38;

		/// <summary>
		/// Words are single bytes. The 16-bit counters carry their own 2-byte word size and
		/// byte-order flag.
		/// </summary>
		public override int WordByteSize => 1;

		/// <summary>
		/// Conversion from an arbitrary object is not offered for this composite type.
		/// </summary>
		public override WirelessStatistics Cast(object obj)
		{
			// Every call fails, so callers must already hold a WirelessStatistics and pass it to
			// EncodeValue or QuantizeValue directly.
			throw new NotSupportedException();
		}
	}
}
