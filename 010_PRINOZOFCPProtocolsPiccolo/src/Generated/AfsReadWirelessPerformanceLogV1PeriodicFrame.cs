/*
 * Decodes and encodes one periodic record of the wireless performance log as a fixed 26-byte
 * frame: 21 bytes hold fields and the rest is zero padding. The constructor runs FromBytes, copies
 * the parsed tuple into read-only properties, and then range-checks them. A frame that gets built
 * therefore has two-byte lists and percentages no higher than 100. ArrayFromBytes cuts a reply
 * buffer into such frames and pads short ones first. ToBytes writes the same bit layout that
 * FromBytes reads. The As... methods let callers pick the periodic view without type tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using static PRINOZO.Common.Parameters.LogicalDefinitions.DateTimeElementDefinition;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadWirelessPerformanceLogV1PeriodicFrame : IAfsReadWirelessPerformanceLogV1PeriodicFrame, IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame, IAfsReadWirelessPerformanceLogV1BaseFrame, IAfsReadWirelessPerformanceLogV1Frame
    {
        /// <summary>
        /// The segment the frame was built from. For frames that ArrayFromBytes padded, this is the
        /// zero-filled 26-byte copy, not the caller's buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadWirelessPerformanceLogV1PeriodicFrame(ArraySegment<byte> rawBytes)
        {
            // FromBytes returns a 19-element value tuple, which C# nests as Item1–Item7, then
            // Rest.Item1–Item7, then Rest.Rest.Item1–Item5. The assignments below follow that
            // nesting in field order.
            var parsedBytes = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            DateTime = parsedBytes.Item1;
            MaxSimultaneousConnections = parsedBytes.Item2;
            BondsUpdated = parsedBytes.Item3;
            BondedDevicesBitmask = parsedBytes.Item4;
            PercentConnectionTimePhone = parsedBytes.Item5;
            PercentConnectionTimeMobileApp = parsedBytes.Item6;
            PercentConnectionTimeOtherHa = parsedBytes.Item7;
            NumDisconnects = parsedBytes.Rest.Item1;
            NumStreamStarts = parsedBytes.Rest.Item2;
            MinActiveOrders = parsedBytes.Rest.Item3;
            MaxActiveOrders = parsedBytes.Rest.Item4;
            PacketErrorRateMaximum = parsedBytes.Rest.Item5;
            PacketErrorRateAverage = parsedBytes.Rest.Item6;
            GfpKeyWriteCount = parsedBytes.Rest.Item7;
            GfpAccountKeyIsNonZero = parsedBytes.Rest.Rest.Item1;
            GfpEventMask = parsedBytes.Rest.Rest.Item2;
            MinimumFreeHeap = parsedBytes.Rest.Rest.Item3;
            MinimumUnusedStack = parsedBytes.Rest.Rest.Item4;
            TaskId = parsedBytes.Rest.Rest.Item5;

            // FromBytes already masks this value to seven bits, and masks the nibble and GFP
            // fields to their widths, so among the numeric checks only the three percentages can
            // actually fail on decoded data.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MaxSimultaneousConnections, nameof(MaxSimultaneousConnections), (byte)0, (byte)127);
            // FromBytes gives an empty list when the segment ends before byte 8, and likewise
            // before bytes 18 and 20 for the heap and stack lists. Frames that short are rejected
            // by these length checks.
            if (BondedDevicesBitmask.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(BondedDevicesBitmask), FormattableString.Invariant($"Invalid data length of '{BondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PercentConnectionTimePhone, nameof(PercentConnectionTimePhone), (byte)0, (byte)100);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PercentConnectionTimeMobileApp, nameof(PercentConnectionTimeMobileApp), (byte)0, (byte)100);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PercentConnectionTimeOtherHa, nameof(PercentConnectionTimeOtherHa), (byte)0, (byte)100);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumDisconnects, nameof(NumDisconnects), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumStreamStarts, nameof(NumStreamStarts), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MinActiveOrders, nameof(MinActiveOrders), (byte)0, (byte)15);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MaxActiveOrders, nameof(MaxActiveOrders), (byte)0, (byte)15);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PacketErrorRateMaximum, nameof(PacketErrorRateMaximum), (byte)0, (byte)15);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PacketErrorRateAverage, nameof(PacketErrorRateAverage), (byte)0, (byte)15);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(GfpKeyWriteCount, nameof(GfpKeyWriteCount), (byte)0, (byte)3);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(GfpEventMask, nameof(GfpEventMask), (byte)0, (byte)31);
            if (MinimumFreeHeap.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(MinimumFreeHeap), FormattableString.Invariant($"Invalid data length of '{MinimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
            if (MinimumUnusedStack.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(MinimumUnusedStack), FormattableString.Invariant($"Invalid data length of '{MinimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
        }

        public DateTimeOffset DateTime { get; }

        public byte MaxSimultaneousConnections { get; }

        public bool BondsUpdated { get; }

        public IReadOnlyList<byte> BondedDevicesBitmask { get; }

        public byte PercentConnectionTimePhone { get; }

        public byte PercentConnectionTimeMobileApp { get; }

        public byte PercentConnectionTimeOtherHa { get; }

        public byte NumDisconnects { get; }

        public byte NumStreamStarts { get; }

        public byte MinActiveOrders { get; }

        public byte MaxActiveOrders { get; }

        public byte PacketErrorRateMaximum { get; }

        public byte PacketErrorRateAverage { get; }

        public byte GfpKeyWriteCount { get; }

        public bool GfpAccountKeyIsNonZero { get; }

        public byte GfpEventMask { get; }

        public IReadOnlyList<byte> MinimumFreeHeap { get; }

        public IReadOnlyList<byte> MinimumUnusedStack { get; }

        public BleTaskIds TaskId { get; }


		/// <inheritdoc />
		public bool TryGetNumStreamStartsBroadcast(out byte value)
		{
		    // This periodic record carries no broadcast stream-start field, so this view reports
		    // that none is present.
		    value = 0;
			return false;
		}
		/// <inheritdoc />
		public bool TryGetNumStreamStarts(out byte value)
		{
		    value = NumStreamStarts;
			return true;
		}

        /// <summary>
        /// FromBytes rejects any frame whose version or type bits differ from these, so they are
        /// kept as statics rather than per-frame fields.
        /// </summary>
        public static byte FormatVersionBle { get; } = 0x03;
        public static WirelessPerformanceLogRecordTypes RecordType { get; } = WirelessPerformanceLogRecordTypes.Periodic;

        /// <summary>
        /// Writes bytes 0–3 as seconds since UtcEpoch, byte 4 as version and type, byte 5 as the
        /// connection count with bit 7 as the bonds flag, and bytes 6–7 as the bitmask. Bytes 8–10
        /// are the percentages, 11 disconnects, 12 stream starts, 13 and 14 the nibble pairs, 15
        /// the packed GFP bits, 16–19 the heap and stack lists, and 20 the task id. The lists are
        /// checked to two bytes each, so the fields fill exactly 21 bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DateTimeOffset dateTime, byte maxSimultaneousConnections, bool bondsUpdated, IReadOnlyList<byte> bondedDevicesBitmask, byte percentConnectionTimePhone, byte percentConnectionTimeMobileApp, byte percentConnectionTimeOtherHa, byte numDisconnects, byte numStreamStarts, byte minActiveOrders, byte maxActiveOrders, byte packetErrorRateMaximum, byte packetErrorRateAverage, byte gfpKeyWriteCount, bool gfpAccountKeyIsNonZero, byte gfpEventMask, IReadOnlyList<byte> minimumFreeHeap, IReadOnlyList<byte> minimumUnusedStack, BleTaskIds taskId)
        {
            var bytes = new List<byte>();

            // The cast drops fractional seconds: a time 90.7 seconds after the epoch is written as
            // 00 00 00 5A.
            bytes.AddRange(((uint)(dateTime - DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            var byte0 = 0;
            byte0 = (byte) (byte0 | FormatVersionBle);
            // 64 sets bit 6, which places record type 1 in the top two bits beside version 3 in
            // the low six, giving 0x43.
            byte0 = (byte) (byte0 | 64);
            bytes.Add((byte) byte0);
            byte0 = 0;
            byte0 = (byte) (byte0 | maxSimultaneousConnections);
            if (bondsUpdated)
            {
                // The bonds-updated flag shares byte 5 with the connection count, which occupies
                // the low seven bits.
                byte0 = (byte) (byte0 | 128);
            }
            bytes.Add((byte) byte0);
            if (bondedDevicesBitmask.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bondedDevicesBitmask), FormattableString.Invariant($"Invalid data length of '{bondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
            bytes.AddRange(bondedDevicesBitmask);
            if (bondedDevicesBitmask.Count < 1)
            {
                bytes.AddRange(new byte[(1 - bondedDevicesBitmask.Count) * 2]);
            }
            bytes.AddRange(percentConnectionTimePhone.ToBigEndianBytes(1));
            bytes.AddRange(percentConnectionTimeMobileApp.ToBigEndianBytes(1));
            bytes.AddRange(percentConnectionTimeOtherHa.ToBigEndianBytes(1));
            bytes.AddRange(numDisconnects.ToBigEndianBytes(1));
            bytes.AddRange(numStreamStarts.ToBigEndianBytes(1));
            var byte1 = 0;
            // Min goes in the low nibble and max in the high one, so min 2 and max 5 give 0x52.
            byte1 = (byte) (byte1 | minActiveOrders);
            byte1 = (byte)(byte1 | (maxActiveOrders << 4));
            bytes.Add((byte) byte1);
            byte1 = 0;
            // Same nibble packing as the byte before: maximum low, average high.
            byte1 = (byte) (byte1 | packetErrorRateMaximum);
            byte1 = (byte)(byte1 | (packetErrorRateAverage << 4));
            bytes.Add((byte) byte1);
            byte1 = 0;
            // Bits 0–1 hold the key write count, bit 2 the account-key flag, and bits 3–7 the
            // event mask. Count 1, flag set and mask 3 give 1 | 4 | 24 = 0x1D.
            byte1 = (byte) (byte1 | gfpKeyWriteCount);
            if (gfpAccountKeyIsNonZero)
            {
                byte1 = (byte) (byte1 | 4);
            }
            byte1 = (byte)(byte1 | (gfpEventMask << 3));
            bytes.Add((byte) byte1);
            if (minimumFreeHeap.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(minimumFreeHeap), FormattableString.Invariant($"Invalid data length of '{minimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
            bytes.AddRange(minimumFreeHeap);
            if (minimumFreeHeap.Count < 1)
            {
                bytes.AddRange(new byte[(1 - minimumFreeHeap.Count) * 2]);
            }
            if (minimumUnusedStack.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(minimumUnusedStack), FormattableString.Invariant($"Invalid data length of '{minimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            }
            bytes.AddRange(minimumUnusedStack);
            if (minimumUnusedStack.Count < 1)
            {
                bytes.AddRange(new byte[(1 - minimumUnusedStack.Count) * 2]);
            }
            // The task id's enum value is written as a single byte at offset 20.
            bytes.AddRange(((int)taskId).ToBigEndianBytes(1));
            // The fields above come to 21 bytes, so this appends five zeros to reach the 26-byte
            // frame size.
            if (bytes.Count < 26)
            {
                bytes.AddRange(new byte[26 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Reads each field at a fixed offset from the start of the segment. A field that lies
        /// beyond the end of a short segment falls back to zero, false or an empty list. Byte 4 is
        /// read without a length guard and must hold the expected version and record type.
        /// </summary>
        public static (DateTimeOffset DateTime, byte MaxSimultaneousConnections, bool BondsUpdated, IReadOnlyList<byte> BondedDevicesBitmask, byte PercentConnectionTimePhone, byte PercentConnectionTimeMobileApp, byte PercentConnectionTimeOtherHa, byte NumDisconnects, byte NumStreamStarts, byte MinActiveOrders, byte MaxActiveOrders, byte PacketErrorRateMaximum, byte PacketErrorRateAverage, byte GfpKeyWriteCount, bool GfpAccountKeyIsNonZero, byte GfpEventMask, IReadOnlyList<byte> MinimumFreeHeap, IReadOnlyList<byte> MinimumUnusedStack, BleTaskIds TaskId) FromBytes(ArraySegment<byte> bytes)
        {
            // An unsigned count of seconds since UtcEpoch. A segment shorter than four bytes
            // yields DateTimeOffset.MinValue.
            var dateTime = bytes.Count < 4 ? DateTimeOffset.MinValue : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(0));
            // The low six bits are the format version and the top two the record type; 0x43 splits
            // into version 3 and type 1.
            if ((bytes.Array![bytes.Offset + 4] & 63) != FormatVersionBle)
            {
                throw new PiccoloProtocolCommandException(
                    "Unexpected formatVersionBle value", null);
            }
            if ((byte)((bytes.Array![bytes.Offset + 4] & 192) >> 6) != (byte)WirelessPerformanceLogRecordTypes.Periodic)
            {
                throw new PiccoloProtocolCommandException(
                    "Unexpected recordType value", null);
            }
            // Byte 5 splits into a seven-bit count and the bonds flag in bit 7, so 0x85 gives 5
            // connections with bonds updated.
            var maxSimultaneousConnections = bytes.Count < 6 ? (byte)0 : (byte)(bytes.Array![bytes.Offset + 5] & 127);
            var bondsUpdated = bytes.Count < 6 ? false : (bytes.Array![bytes.Offset + 5] & 128) != 0;
            var bondedDevicesBitmask = bytes.Count < 8 ? Array.Empty<byte>() : bytes.TakeRange(6, 8).ToArray();
            var percentConnectionTimePhone = bytes.Count < 9 ? (byte)0 : bytes.Array![bytes.Offset + 8];
            var percentConnectionTimeMobileApp = bytes.Count < 10 ? (byte)0 : bytes.Array![bytes.Offset + 9];
            var percentConnectionTimeOtherHa = bytes.Count < 11 ? (byte)0 : bytes.Array![bytes.Offset + 10];
            var numDisconnects = bytes.Count < 12 ? (byte)0 : bytes.Array![bytes.Offset + 11];
            var numStreamStarts = bytes.Count < 13 ? (byte)0 : bytes.Array![bytes.Offset + 12];
            // Nibble split: 0x52 gives min 2 and max 5.
            var minActiveOrders = bytes.Count < 14 ? (byte)0 : (byte)(bytes.Array![bytes.Offset + 13] & 15);
            var maxActiveOrders = bytes.Count < 14 ? (byte)0 : (byte)((bytes.Array![bytes.Offset + 13] & 240) >> 4);
            var packetErrorRateMaximum = bytes.Count < 15 ? (byte)0 : (byte)(bytes.Array![bytes.Offset + 14] & 15);
            var packetErrorRateAverage = bytes.Count < 15 ? (byte)0 : (byte)((bytes.Array![bytes.Offset + 14] & 240) >> 4);
            // Byte 15 unpacks as in ToBytes: 0x1D gives count 1, the account-key flag set, and
            // mask 3.
            var gfpKeyWriteCount = bytes.Count < 16 ? (byte)0 : (byte)(bytes.Array![bytes.Offset + 15] & 3);
            var gfpAccountKeyIsNonZero = bytes.Count < 16 ? false : (bytes.Array![bytes.Offset + 15] & 4) != 0;
            var gfpEventMask = bytes.Count < 16 ? (byte)0 : (byte)((bytes.Array![bytes.Offset + 15] & 248) >> 3);
            // Heap and stack values stay raw two-byte lists rather than being turned into numbers.
            var minimumFreeHeap = bytes.Count < 18 ? Array.Empty<byte>() : bytes.TakeRange(16, 18).ToArray();
            var minimumUnusedStack = bytes.Count < 20 ? Array.Empty<byte>() : bytes.TakeRange(18, 20).ToArray();
            // Byte 20 is cast to the enum without checking that it names a defined member.
            var taskId = bytes.Count < 21 ? (BleTaskIds)0 : (BleTaskIds)(bytes.Array![bytes.Offset + 20]);

            var ret = (dateTime, maxSimultaneousConnections, bondsUpdated, bondedDevicesBitmask as IReadOnlyList<byte>, percentConnectionTimePhone, percentConnectionTimeMobileApp, percentConnectionTimeOtherHa, numDisconnects, numStreamStarts, minActiveOrders, maxActiveOrders, packetErrorRateMaximum, packetErrorRateAverage, gfpKeyWriteCount, gfpAccountKeyIsNonZero, gfpEventMask, minimumFreeHeap as IReadOnlyList<byte>, minimumUnusedStack as IReadOnlyList<byte>, taskId);

            return ret;
        }

        /// <summary>
        /// Splits a reply into back-to-back frames of numBytesPerFrame bytes each. The array size
        /// is the integer quotient Count / numBytesPerFrame, so 60 bytes at 21 per frame give two
        /// frames.
        /// </summary>
        public static IAfsReadWirelessPerformanceLogV1PeriodicFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var result = new AfsReadWirelessPerformanceLogV1PeriodicFrame[bytes.Count / numBytesPerFrame];
            var frameIndex = 0;

            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
	                // There are left over bytes, which should be ignored.
                    break;
                }

                ArraySegment<byte> frame;
                // A frame shorter than 26 bytes is copied into a zeroed 26-byte buffer, so fields
                // the sender left out decode as zero instead of failing the constructor's length
                // checks. Longer or equal frames are wrapped in place and share the caller's
                // array.
                if (numBytesPerFrame < 26)
                {
                    var tempBytes = new byte[26];
                    Array.Copy(bytes.Array!, bytes.Offset + i, tempBytes, 0, numBytesPerFrame);
                    frame = new ArraySegment<byte>(tempBytes);
                }
                else
                {
                    frame = new ArraySegment<byte>(bytes.Array!, bytes.Offset + i, numBytesPerFrame);
                }

                result[frameIndex++] = new AfsReadWirelessPerformanceLogV1PeriodicFrame(frame);
            }

            return result;
        }

        /// <summary>
        /// Only another AfsReadWirelessPerformanceLogV1PeriodicFrame can be equal; a frame of
        /// another kind seen through a shared interface never is.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is AfsReadWirelessPerformanceLogV1PeriodicFrame other))
            {
                return false;
            }

            // The byte-list fields are compared by content, so two frames decoded from separate
            // buffers with the same contents compare equal here.
            return (Equals(DateTime, other.DateTime) && Equals(MaxSimultaneousConnections, other.MaxSimultaneousConnections) && Equals(BondsUpdated, other.BondsUpdated) && BondedDevicesBitmask.SequenceEqual(other.BondedDevicesBitmask) && Equals(PercentConnectionTimePhone, other.PercentConnectionTimePhone) && Equals(PercentConnectionTimeMobileApp, other.PercentConnectionTimeMobileApp) && Equals(PercentConnectionTimeOtherHa, other.PercentConnectionTimeOtherHa) && Equals(NumDisconnects, other.NumDisconnects) && Equals(NumStreamStarts, other.NumStreamStarts) && Equals(MinActiveOrders, other.MinActiveOrders) && Equals(MaxActiveOrders, other.MaxActiveOrders) && Equals(PacketErrorRateMaximum, other.PacketErrorRateMaximum) && Equals(PacketErrorRateAverage, other.PacketErrorRateAverage) && Equals(GfpKeyWriteCount, other.GfpKeyWriteCount) && Equals(GfpAccountKeyIsNonZero, other.GfpAccountKeyIsNonZero) && Equals(GfpEventMask, other.GfpEventMask) && MinimumFreeHeap.SequenceEqual(other.MinimumFreeHeap) && MinimumUnusedStack.SequenceEqual(other.MinimumUnusedStack) && Equals(TaskId, other.TaskId));
        }

        /// <summary>
        /// Covers the same fields as Equals, each term multiplied by 397 and XORed in. The byte
        /// lists are hashed through EnumerableExtensions rather than by reference, in line with the
        /// content comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode ^= DateTime.GetHashCode() * 397;
            hashCode ^= MaxSimultaneousConnections.GetHashCode() * 397;
            hashCode ^= BondsUpdated.GetHashCode() * 397;
            hashCode ^= EnumerableExtensions.GetHashCode<byte>(BondedDevicesBitmask) * 397;
            hashCode ^= PercentConnectionTimePhone.GetHashCode() * 397;
            hashCode ^= PercentConnectionTimeMobileApp.GetHashCode() * 397;
            hashCode ^= PercentConnectionTimeOtherHa.GetHashCode() * 397;
            hashCode ^= NumDisconnects.GetHashCode() * 397;
            hashCode ^= NumStreamStarts.GetHashCode() * 397;
            hashCode ^= MinActiveOrders.GetHashCode() * 397;
            hashCode ^= MaxActiveOrders.GetHashCode() * 397;
            hashCode ^= PacketErrorRateMaximum.GetHashCode() * 397;
            hashCode ^= PacketErrorRateAverage.GetHashCode() * 397;
            hashCode ^= GfpKeyWriteCount.GetHashCode() * 397;
            hashCode ^= GfpAccountKeyIsNonZero.GetHashCode() * 397;
            hashCode ^= GfpEventMask.GetHashCode() * 397;
            hashCode ^= EnumerableExtensions.GetHashCode<byte>(MinimumFreeHeap) * 397;
            hashCode ^= EnumerableExtensions.GetHashCode<byte>(MinimumUnusedStack) * 397;
            hashCode ^= TaskId.GetHashCode() * 397;

            return hashCode;
        }

        /// <summary>
        /// Shows the static version and record type next to the decoded fields. Each byte list is
        /// printed as its count in brackets followed by its hex bytes.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder(nameof(AfsReadWirelessPerformanceLogV1PeriodicFrame) + "(");
            stringBuilder.Append($"{nameof(DateTime)}: {DateTime}");
            stringBuilder.Append($", {nameof(FormatVersionBle)}: {FormatVersionBle}");
            stringBuilder.Append($", {nameof(RecordType)}: {RecordType}");
            stringBuilder.Append($", {nameof(MaxSimultaneousConnections)}: {MaxSimultaneousConnections}");
            stringBuilder.Append($", {nameof(BondsUpdated)}: {BondsUpdated}");
            stringBuilder.Append($", {nameof(BondedDevicesBitmask)}: [{BondedDevicesBitmask.Count}] {BondedDevicesBitmask.ToHexString(" ")}");
            stringBuilder.Append($", {nameof(PercentConnectionTimePhone)}: {PercentConnectionTimePhone}");
            stringBuilder.Append($", {nameof(PercentConnectionTimeMobileApp)}: {PercentConnectionTimeMobileApp}");
            stringBuilder.Append($", {nameof(PercentConnectionTimeOtherHa)}: {PercentConnectionTimeOtherHa}");
            stringBuilder.Append($", {nameof(NumDisconnects)}: {NumDisconnects}");
            stringBuilder.Append($", {nameof(NumStreamStarts)}: {NumStreamStarts}");
            stringBuilder.Append($", {nameof(MinActiveOrders)}: {MinActiveOrders}");
            stringBuilder.Append($", {nameof(MaxActiveOrders)}: {MaxActiveOrders}");
            stringBuilder.Append($", {nameof(PacketErrorRateMaximum)}: {PacketErrorRateMaximum}");
            stringBuilder.Append($", {nameof(PacketErrorRateAverage)}: {PacketErrorRateAverage}");
            stringBuilder.Append($", {nameof(GfpKeyWriteCount)}: {GfpKeyWriteCount}");
            stringBuilder.Append($", {nameof(GfpAccountKeyIsNonZero)}: {GfpAccountKeyIsNonZero}");
            stringBuilder.Append($", {nameof(GfpEventMask)}: {GfpEventMask}");
            stringBuilder.Append($", {nameof(MinimumFreeHeap)}: [{MinimumFreeHeap.Count}] {MinimumFreeHeap.ToHexString(" ")}");
            stringBuilder.Append($", {nameof(MinimumUnusedStack)}: [{MinimumUnusedStack.Count}] {MinimumUnusedStack.ToHexString(" ")}");
            stringBuilder.Append($", {nameof(TaskId)}: {TaskId}");

            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the segment the constructor received, not a re-encoding through ToBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// The As... methods act as typed casts. This class answers the periodic and periodic-base
        /// views and returns null for the V2 and startup views, so callers can branch on a null
        /// check.
        /// </summary>
        public IAfsReadWirelessPerformanceLogV1PeriodicFrame AsPeriodicFrame()
        {
            return this;
        }
        public IAfsReadWirelessPerformanceLogV1PeriodicV2Frame? AsPeriodicV2Frame()
        {
            return null;
        }
        public IAfsReadWirelessPerformanceLogV1StartupFrame? AsStartupFrame()
        {
            return null;
        }
        public IAfsReadWirelessPerformanceLogV1StartupV2Frame? AsStartupV2Frame()
        {
            return null;
        }
        public IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame? AsPeriodicBaseFrame()
        {
            return this;
        }
        public IAfsReadWirelessPerformanceLogV1StartupBaseFrame? AsStartupBaseFrame()
        {
            return null;
        }
    }
}
