/*
 * Parses and builds one periodic record of a wireless performance log: a 26-byte frame whose first
 * 21 bytes carry data and whose remaining bytes are zero. FromBytes decodes a byte segment into a
 * tuple. The constructor copies that tuple into get-only properties and then range-checks them.
 * ToBytes does the reverse, packing separate values into bytes at the same offsets. ArrayFromBytes
 * cuts a buffer into equal-sized frames and passes each one through the constructor. Byte 4
 * carries a format version and a record type that FromBytes checks, so a segment holding a
 * different record type or version is rejected instead of decoded.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Properties are get-only and set only in the constructor. The As... methods let a caller
    /// holding a shared frame interface test whether this frame is the periodic kind.
    /// </summary>
    internal class AfsReadWirelessPerformanceLogV1PeriodicFrame : IAfsReadWirelessPerformanceLogV1PeriodicFrame
    {
        /// <summary>
        /// Holds the segment exactly as it was passed in, and GetBytes returns it. When
        /// ArrayFromBytes padded a short frame, this is that 26-byte copy; otherwise it is a view
        /// into the caller's array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Decoding comes first, so a wrong version or record type throws
        /// PiccoloProtocolCommandException before any property is set. Range errors on the decoded
        /// values then throw ArgumentOutOfRangeException.
        /// </summary>
        public AfsReadWirelessPerformanceLogV1PeriodicFrame(ArraySegment<byte> rawBytes)
        {
            var values = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DateTime = values.dateTime;
            MaxSimultaneousConnections = values.maxSimultaneousConnections;
            BondsUpdated = values.bondsUpdated;
            BondedDevicesBitmask = values.bondedDevicesBitmask;
            PercentConnectionTimePhone = values.percentConnectionTimePhone;
            PercentConnectionTimeMobileApp = values.percentConnectionTimeMobileApp;
            PercentConnectionTimeOtherHa = values.percentConnectionTimeOtherHa;
            NumDisconnects = values.numDisconnects;
            NumStreamStarts = values.numStreamStarts;
            Side = values.side;
            PacketErrorRateMaximum = values.packetErrorRateMaximum;
            PacketErrorRateAverage = values.packetErrorRateAverage;
            GfpKeyWriteCount = values.gfpKeyWriteCount;
            GfpAccountKeyIsNonZero = values.gfpAccountKeyIsNonZero;
            GfpEventMask = values.gfpEventMask;
            MinimumFreeHeap = values.minimumFreeHeap;
            MinimumUnusedStack = values.minimumUnusedStack;
            TaskId = values.taskId;
            // FromBytes returns an empty list for a field the segment is too short to hold, so a
            // segment under 20 bytes fails one of the two-byte length checks below. The percentage
            // checks reject anything above 100; for example, a raw 0x65 (101) at offset 8 throws.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MaxSimultaneousConnections, nameof(MaxSimultaneousConnections), 0, 127);
            if (BondedDevicesBitmask.Count != 2) throw new ArgumentOutOfRangeException(nameof(BondedDevicesBitmask), FormattableString.Invariant($"Invalid data length of '{BondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PercentConnectionTimePhone, nameof(PercentConnectionTimePhone), 0, 100);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PercentConnectionTimeMobileApp, nameof(PercentConnectionTimeMobileApp), 0, 100);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PercentConnectionTimeOtherHa, nameof(PercentConnectionTimeOtherHa), 0, 100);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumDisconnects, nameof(NumDisconnects), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumStreamStarts, nameof(NumStreamStarts), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PacketErrorRateMaximum, nameof(PacketErrorRateMaximum), 0, 15);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PacketErrorRateAverage, nameof(PacketErrorRateAverage), 0, 15);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(GfpKeyWriteCount, nameof(GfpKeyWriteCount), 0, 3);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(GfpEventMask, nameof(GfpEventMask), 0, 31);
            if (MinimumFreeHeap.Count != 2) throw new ArgumentOutOfRangeException(nameof(MinimumFreeHeap), FormattableString.Invariant($"Invalid data length of '{MinimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            if (MinimumUnusedStack.Count != 2) throw new ArgumentOutOfRangeException(nameof(MinimumUnusedStack), FormattableString.Invariant($"Invalid data length of '{MinimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
        }


        /// <summary>
        /// Seconds since DateTimeElementDefinition.UtcEpoch, read from bytes 0-3. It is
        /// DateTimeOffset.MinValue only when the segment is shorter than 4 bytes.
        /// </summary>
        public DateTimeOffset DateTime { get; }

        public byte MaxSimultaneousConnections { get; }

        public bool BondsUpdated { get; }

        /// <summary>
        /// Bytes 6-7, copied into a new array by FromBytes, so later changes to the source buffer
        /// do not show here.
        /// </summary>
        public IReadOnlyList<byte> BondedDevicesBitmask { get; }

        public byte PercentConnectionTimePhone { get; }

        public byte PercentConnectionTimeMobileApp { get; }

        public byte PercentConnectionTimeOtherHa { get; }

        public byte NumDisconnects { get; }

        public byte NumStreamStarts { get; }

        public byte Side { get; }

        public byte PacketErrorRateMaximum { get; }

        public byte PacketErrorRateAverage { get; }

        public byte GfpKeyWriteCount { get; }

        public bool GfpAccountKeyIsNonZero { get; }

        public byte GfpEventMask { get; }

        public IReadOnlyList<byte> MinimumFreeHeap { get; }

        public IReadOnlyList<byte> MinimumUnusedStack { get; }

        /// <summary>
        /// Byte 20 is cast directly to the enum. No check is made that the value is a declared
        /// member.
        /// </summary>
        public BleTaskIds TaskId { get; }


        /// <summary>
        /// This record has no broadcast stream-start count, so the method returns false with value
        /// 0. Callers going through the shared interface must test the result.
        /// </summary>
        public bool TryGetNumStreamStartsBroadcast(out byte value)
        {
            value = 0;
            return false;
        }

        /// <summary>
        /// Always succeeds for this record type and returns the byte at offset 12.
        /// </summary>
        public bool TryGetNumStreamStarts(out byte value)
        {
            value = NumStreamStarts;
            return true;
        }

        /// <summary>
        /// The value expected in the low six bits of byte 4. FromBytes throws on any other value,
        /// and ToBytes writes 3 as a constant.
        /// </summary>
        public static byte FormatVersionBle { get; } = 3;

        /// <summary>
        /// Used only by ToString. The matching wire value, 1 in the top two bits of byte 4, is
        /// written as a literal in both ToBytes and FromBytes.
        /// </summary>
        public static WirelessPerformanceLogRecordTypes RecordType { get; } = WirelessPerformanceLogRecordTypes.Periodic;

        /// <summary>
        /// Writes each field at the offset FromBytes reads it from, producing 21 bytes that are
        /// zero-padded to 26. Each two-byte list argument must have exactly two elements; otherwise
        /// ArgumentOutOfRangeException is thrown partway through the build.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DateTimeOffset dateTime, byte maxSimultaneousConnections, bool bondsUpdated, IReadOnlyList<byte> bondedDevicesBitmask, byte percentConnectionTimePhone, byte percentConnectionTimeMobileApp, byte percentConnectionTimeOtherHa, byte numDisconnects, byte numStreamStarts, byte side, byte packetErrorRateMaximum, byte packetErrorRateAverage, byte gfpKeyWriteCount, bool gfpAccountKeyIsNonZero, byte gfpEventMask, IReadOnlyList<byte> minimumFreeHeap, IReadOnlyList<byte> minimumUnusedStack, BleTaskIds taskId)
        {
            List<byte> result = new List<byte>();
            // The uint cast drops the fractional seconds, and the value is written as 4 big-endian
            // bytes. For example, 60.9 s after UtcEpoch gives 00 00 00 3C.
            result.AddRange(((uint)dateTime.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            byte packed = 0;
            // Byte 4 puts version 3 in bits 0-5 and record type 1 in bits 6-7, giving 0x43.
            packed = (byte)(packed | (3 & 63));
            packed = (byte)(packed | 1 << 6);
            result.Add(packed);
            packed = 0;
            // Byte 5 holds the connection count in its low seven bits and sets bit 7 when bonds
            // were updated. For example, 5 connections with bondsUpdated true gives 0x85.
            packed = (byte)(packed | (maxSimultaneousConnections & 127));
            if (bondsUpdated) packed = (byte)(packed | 128);
            result.Add(packed);
            if (bondedDevicesBitmask.Count != 2) throw new ArgumentOutOfRangeException(nameof(bondedDevicesBitmask), FormattableString.Invariant($"Invalid data length of '{bondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            result.AddRange(bondedDevicesBitmask);
            if (bondedDevicesBitmask.Count < 1) result.AddRange(new byte[1-bondedDevicesBitmask.Count*2]);
            // Bytes 8 to 12 follow one byte each: the three percentages, then the disconnect
            // count, then the stream-start count.
            result.AddRange(percentConnectionTimePhone.ToBigEndianBytes(1));
            result.AddRange(percentConnectionTimeMobileApp.ToBigEndianBytes(1));
            result.AddRange(percentConnectionTimeOtherHa.ToBigEndianBytes(1));
            result.AddRange(numDisconnects.ToBigEndianBytes(1));
            result.AddRange(numStreamStarts.ToBigEndianBytes(1));
            result.Add(side);
            packed = 0;
            // Byte 14 holds the maximum in its low nibble and the average shifted into its high
            // nibble. For example, maximum 2 and average 5 give 0x52.
            packed = (byte)(packed | (packetErrorRateMaximum & 15));
            packed = (byte)(packed | (packetErrorRateAverage << 4));
            result.Add(packed);
            // Byte 15 holds the key write count in bits 0-1, the account-key flag in bit 2 and the
            // event mask in bits 3-7. For example, 2, true and 5 give 0x2E.
            packed = 0;
            packed = (byte)(packed | (gfpKeyWriteCount & 3));
            if (gfpAccountKeyIsNonZero) packed = (byte)(packed | 1 << 2);
            packed = (byte)(packed | (gfpEventMask << 3));
            result.Add(packed);
            // Bytes 16-17 and then 18-19; each list's length is checked just before it is
            // appended.
            if (minimumFreeHeap.Count != 2) throw new ArgumentOutOfRangeException(nameof(minimumFreeHeap), FormattableString.Invariant($"Invalid data length of '{minimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            result.AddRange(minimumFreeHeap);
            if (minimumFreeHeap.Count < 1) result.AddRange(new byte[1-minimumFreeHeap.Count*2]);
            if (minimumUnusedStack.Count != 2) throw new ArgumentOutOfRangeException(nameof(minimumUnusedStack), FormattableString.Invariant($"Invalid data length of '{minimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            result.AddRange(minimumUnusedStack);
            if (minimumUnusedStack.Count < 1) result.AddRange(new byte[1-minimumUnusedStack.Count*2]);
            // Byte 20 is the task id's integer value written as a single byte.
            result.AddRange(((int)taskId).ToBigEndianBytes(1));
            // Zero bytes fill offsets 21-25 so the output matches the 26-byte frame size.
            if (result.Count < 26) result.AddRange(new byte[26-result.Count]);
            return result;
        }

        /// <summary>
        /// Reads every field from a fixed offset. A field whose bytes lie past the segment's end
        /// decodes to zero, false or an empty array instead of throwing. Byte 4 is read without a
        /// length test, so the segment is expected to hold at least five bytes.
        /// </summary>
        public static (DateTimeOffset dateTime, byte maxSimultaneousConnections, bool bondsUpdated, IReadOnlyList<byte> bondedDevicesBitmask, byte percentConnectionTimePhone, byte percentConnectionTimeMobileApp, byte percentConnectionTimeOtherHa, byte numDisconnects, byte numStreamStarts, byte side, byte packetErrorRateMaximum, byte packetErrorRateAverage, byte gfpKeyWriteCount, bool gfpAccountKeyIsNonZero, byte gfpEventMask, IReadOnlyList<byte> minimumFreeHeap, IReadOnlyList<byte> minimumUnusedStack, BleTaskIds taskId) FromBytes(ArraySegment<byte> bytes)
        {
            // Bytes 0-3 are read as an unsigned seconds count and added to UtcEpoch; ToBytes
            // writes this field big-endian.
            DateTimeOffset dateTime = bytes.Count < 4 ? DateTimeOffset.MinValue : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(0, true));
            // The low six bits of byte 4 must equal FormatVersionBle. For example, 0x43 & 63 = 3
            // passes.
            if ((byte)(bytes.Array[bytes.Offset+4] & 63) != FormatVersionBle) throw new PiccoloProtocolCommandException("Unexpected formatVersionBle value");
            // The top two bits must equal 1 for a periodic record. For example, 0x43 & 192 = 0x40,
            // and shifting right by 6 gives 1. A startup record's 0x03 gives 0 and throws.
            if ((byte)(bytes.Array[bytes.Offset+4] & 192) >> 6 != 1) throw new PiccoloProtocolCommandException("Unexpected recordType value");
            // Byte 5 is split into two values: 0x85 yields 5 connections here and bondsUpdated
            // true on the next line.
            byte maxSimultaneousConnections = bytes.Count < 6 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset+5]) & 127);
            bool bondsUpdated = bytes.Count >= 6 && (bytes.Array[bytes.Offset+5] & 128) != 0;
            // Takes the bitmask bytes at offsets 6-7. A shorter segment gives an empty array,
            // which the constructor then rejects.
            byte[] bondedDevicesBitmask = bytes.Count < 8 ? new byte[0] : bytes.TakeRange(6, 8).ToArray();
            byte percentConnectionTimePhone = bytes.Count < 9 ? (byte)0 : bytes.Array[bytes.Offset+8];
            byte percentConnectionTimeMobileApp = bytes.Count < 10 ? (byte)0 : bytes.Array[bytes.Offset+9];
            byte percentConnectionTimeOtherHa = bytes.Count < 11 ? (byte)0 : bytes.Array[bytes.Offset+10];
            byte numDisconnects = bytes.Count < 12 ? (byte)0 : bytes.Array[bytes.Offset+11];
            byte numStreamStarts = bytes.Count < 13 ? (byte)0 : bytes.Array[bytes.Offset+12];
            byte side = bytes.Count < 14 ? (byte)0 : bytes.Array[bytes.Offset+13];
            // Byte 14 is split into nibbles: 0x52 yields maximum 2 and average 5.
            byte packetErrorRateMaximum = bytes.Count < 15 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset+14]) & 15);
            byte packetErrorRateAverage = bytes.Count < 15 ? (byte)0 : (byte)(((byte)(bytes.Array[bytes.Offset+14]) & 240) >> 4);
            // Byte 15 is split into bit fields: 0x2E (0010 1110) yields write count 2, account-key
            // flag true and event mask 5.
            byte gfpKeyWriteCount = bytes.Count < 16 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset+15]) & 3);
            bool gfpAccountKeyIsNonZero = bytes.Count >= 16 && (bytes.Array[bytes.Offset+15] & 4) != 0;
            byte gfpEventMask = bytes.Count < 16 ? (byte)0 : (byte)(((byte)(bytes.Array[bytes.Offset+15]) & 248) >> 3);
            // Heap and stack values are kept as raw two-byte arrays (offsets 16-17 and 18-19); no
            // integer conversion is done.
            byte[] minimumFreeHeap = bytes.Count < 18 ? new byte[0] : bytes.TakeRange(16, 18).ToArray();
            byte[] minimumUnusedStack = bytes.Count < 20 ? new byte[0] : bytes.TakeRange(18, 20).ToArray();
            // Byte 20, or 0 when the segment ends before it.
            BleTaskIds taskId = bytes.Count < 21 ? (BleTaskIds)0 : (BleTaskIds)bytes.Array[bytes.Offset+20];
            return (dateTime, maxSimultaneousConnections, bondsUpdated, bondedDevicesBitmask, percentConnectionTimePhone, percentConnectionTimeMobileApp, percentConnectionTimeOtherHa, numDisconnects, numStreamStarts, side, packetErrorRateMaximum, packetErrorRateAverage, gfpKeyWriteCount, gfpAccountKeyIsNonZero, gfpEventMask, minimumFreeHeap, minimumUnusedStack, taskId);
        }

        /// <summary>
        /// Splits the bytes into consecutive frames of numBytesPerFrame each, and the result length
        /// is bytes.Count / numBytesPerFrame. For example, 55 bytes at 26 per frame gives 2 frames,
        /// and the last 3 bytes are ignored.
        /// </summary>
        public static IAfsReadWirelessPerformanceLogV1PeriodicFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadWirelessPerformanceLogV1PeriodicFrame[bytes.Count / numBytesPerFrame];
            var count = 0;
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Stops at a trailing partial frame, so count never goes past the array's length.
                if (bytes.Count - i < numBytesPerFrame) break;
                ArraySegment<byte> segment;
                // A frame shorter than 26 bytes is copied into a zeroed 26-byte buffer. A 16-byte
                // frame therefore decodes its heap and stack fields as zero bytes instead of
                // failing the length checks.
                if (numBytesPerFrame < 26)
                {
                    var buffer = new byte[26];
                    Array.Copy(bytes.Array, bytes.Offset+i, buffer, 0, numBytesPerFrame);
                    segment = new ArraySegment<byte>(buffer);
                }
                else
                {
                    // A frame of 26 bytes or more shares the caller's array without copying, and
                    // bytes past offset 20 are not decoded.
                    segment = new ArraySegment<byte>(bytes.Array, bytes.Offset+i, numBytesPerFrame);
                }
                frames[count++] = new AfsReadWirelessPerformanceLogV1PeriodicFrame(segment);
            }
            return frames;
        }

        /// <summary>
        /// Compares every decoded property for equality, with list properties compared element by
        /// element. Raw bytes are not compared, so two frames that differ only in padding or length
        /// are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as AfsReadWirelessPerformanceLogV1PeriodicFrame;
            if (other == null) return false;
            return Equals(DateTime, other.DateTime) && Equals(MaxSimultaneousConnections, other.MaxSimultaneousConnections) && Equals(BondsUpdated, other.BondsUpdated) && BondedDevicesBitmask.SequenceEqual(other.BondedDevicesBitmask) && Equals(PercentConnectionTimePhone, other.PercentConnectionTimePhone) && Equals(PercentConnectionTimeMobileApp, other.PercentConnectionTimeMobileApp) && Equals(PercentConnectionTimeOtherHa, other.PercentConnectionTimeOtherHa) && Equals(NumDisconnects, other.NumDisconnects) && Equals(NumStreamStarts, other.NumStreamStarts) && Equals(Side, other.Side) && Equals(PacketErrorRateMaximum, other.PacketErrorRateMaximum) && Equals(PacketErrorRateAverage, other.PacketErrorRateAverage) && Equals(GfpKeyWriteCount, other.GfpKeyWriteCount) && Equals(GfpAccountKeyIsNonZero, other.GfpAccountKeyIsNonZero) && Equals(GfpEventMask, other.GfpEventMask) && MinimumFreeHeap.SequenceEqual(other.MinimumFreeHeap) && MinimumUnusedStack.SequenceEqual(other.MinimumUnusedStack) && Equals(TaskId, other.TaskId);
        }

        /// <summary>
        /// Combines exactly the properties Equals compares, so equal frames get equal hashes.
        /// Because the terms are joined with XOR, the result does not depend on their order.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(0 ^ (DateTime.GetHashCode() * 397) ^ (MaxSimultaneousConnections.GetHashCode() * 397) ^ (BondsUpdated.GetHashCode() * 397) ^ (EnumerableExtensions.GetHashCode<byte>(BondedDevicesBitmask) * 397) ^ (PercentConnectionTimePhone.GetHashCode() * 397) ^ (PercentConnectionTimeMobileApp.GetHashCode() * 397) ^ (PercentConnectionTimeOtherHa.GetHashCode() * 397) ^ (NumDisconnects.GetHashCode() * 397) ^ (NumStreamStarts.GetHashCode() * 397) ^ (Side.GetHashCode() * 397) ^ (PacketErrorRateMaximum.GetHashCode() * 397) ^ (PacketErrorRateAverage.GetHashCode() * 397) ^ (GfpKeyWriteCount.GetHashCode() * 397) ^ (GfpAccountKeyIsNonZero.GetHashCode() * 397) ^ (GfpEventMask.GetHashCode() * 397) ^ (EnumerableExtensions.GetHashCode<byte>(MinimumFreeHeap) * 397) ^ (EnumerableExtensions.GetHashCode<byte>(MinimumUnusedStack) * 397) ^ (TaskId.GetHashCode() * 397));
        }

        /// <summary>
        /// Builds one line such as "AfsReadWirelessPerformanceLogV1PeriodicFrame(DateTime: ...,
        /// FormatVersionBle: 3, RecordType: Periodic, ...)". Each list property appears as its
        /// count in brackets followed by its bytes in hex.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("AfsReadWirelessPerformanceLogV1PeriodicFrame(");
            var _ = DateTime;
            builder.Append($"DateTime: {DateTime}");
            builder.Append($", FormatVersionBle: {FormatVersionBle}");
            builder.Append($", RecordType: {RecordType}");
            builder.Append($", MaxSimultaneousConnections: {MaxSimultaneousConnections}");
            builder.Append($", BondsUpdated: {BondsUpdated}");
            builder.Append($", BondedDevicesBitmask: [{BondedDevicesBitmask.Count}] {BondedDevicesBitmask.ToHexString(" ")}");
            builder.Append($", PercentConnectionTimePhone: {PercentConnectionTimePhone}");
            builder.Append($", PercentConnectionTimeMobileApp: {PercentConnectionTimeMobileApp}");
            builder.Append($", PercentConnectionTimeOtherHa: {PercentConnectionTimeOtherHa}");
            builder.Append($", NumDisconnects: {NumDisconnects}");
            builder.Append($", NumStreamStarts: {NumStreamStarts}");
            builder.Append($", Side: {Side}");
            builder.Append($", PacketErrorRateMaximum: {PacketErrorRateMaximum}");
            builder.Append($", PacketErrorRateAverage: {PacketErrorRateAverage}");
            builder.Append($", GfpKeyWriteCount: {GfpKeyWriteCount}");
            builder.Append($", GfpAccountKeyIsNonZero: {GfpAccountKeyIsNonZero}");
            builder.Append($", GfpEventMask: {GfpEventMask}");
            builder.Append($", MinimumFreeHeap: [{MinimumFreeHeap.Count}] {MinimumFreeHeap.ToHexString(" ")}");
            builder.Append($", MinimumUnusedStack: [{MinimumUnusedStack.Count}] {MinimumUnusedStack.ToHexString(" ")}");
            builder.Append($", TaskId: {TaskId}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Returns the stored segment rather than re-encoding through ToBytes, so bytes past offset
        /// 20 come back as they were received.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The As... methods act as type tests: this class returns itself for the periodic and
        /// periodic-base kinds and null for every other kind.
        /// </summary>
        public IAfsReadWirelessPerformanceLogV1StartupFrame AsStartupFrame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1PeriodicFrame AsPeriodicFrame()
        {
            return this;
        }

        /// <summary>
        /// These three methods are explicit interface implementations, so they can only be called
        /// through IAfsReadWirelessPerformanceLogV1Frame.
        /// </summary>
        IAfsReadWirelessPerformanceLogV1PeriodicV2Frame IAfsReadWirelessPerformanceLogV1Frame.AsPeriodicV2Frame()
        {
            return null;
        }

        IAfsReadWirelessPerformanceLogV1StartupV2Frame IAfsReadWirelessPerformanceLogV1Frame.AsStartupV2Frame()
        {
            return null;
        }

        IAfsReadWirelessPerformanceLogV1StartupBaseFrame IAfsReadWirelessPerformanceLogV1Frame.AsStartupBaseFrame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame AsPeriodicBaseFrame()
        {
            return this;
        }
    }
}
