/*
 * Parses and builds one startup record of a wireless performance log, using the same 21-byte
 * layout and 26-byte padded frame as the periodic frame in this document. The difference is that
 * the top two bits of byte 4 must be 0. FromBytes decodes a segment into a tuple, and the
 * constructor copies that tuple into get-only properties before range-checking them. ToBytes packs
 * separate values back into bytes, and ArrayFromBytes slices a buffer into equal-sized frames for
 * the constructor. A segment holding a periodic record fails the record-type check in FromBytes,
 * so this class can be tried on a record of unknown kind.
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
    /// Each property is get-only and assigned once in the constructor. The As... methods report
    /// this frame as the startup kind.
    /// </summary>
    internal class AfsReadWirelessPerformanceLogV1StartupFrame : IAfsReadWirelessPerformanceLogV1StartupFrame
    {
        /// <summary>
        /// The constructor's segment is kept as given and returned by GetBytes. It is either a
        /// 26-byte padded copy made by ArrayFromBytes or a view into the caller's array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes throws PiccoloProtocolCommandException on a wrong version or record type
        /// before any property is assigned. The checks afterwards throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public AfsReadWirelessPerformanceLogV1StartupFrame(ArraySegment<byte> rawBytes)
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
            // Short segments decode list fields as empty, so anything under 20 bytes fails a
            // two-byte length check here. A percentage byte above 100, such as 0x65 at offset 9,
            // throws.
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
        /// DateTimeOffset.MinValue when fewer than 4 bytes are present.
        /// </summary>
        public DateTimeOffset DateTime { get; }

        public byte MaxSimultaneousConnections { get; }

        public bool BondsUpdated { get; }

        /// <summary>
        /// Bytes 6-7, held as a copied array that is independent of the source buffer.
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
        /// Byte 20 cast to the enum as is, with no check against its declared members.
        /// </summary>
        public BleTaskIds TaskId { get; }


        /// <summary>
        /// A startup record carries no broadcast stream-start count, so this returns false with
        /// value 0.
        /// </summary>
        public bool TryGetNumStreamStartsBroadcast(out byte value)
        {
            value = 0;
            return false;
        }

        /// <summary>
        /// Always returns true with the byte at offset 12.
        /// </summary>
        public bool TryGetNumStreamStarts(out byte value)
        {
            value = NumStreamStarts;
            return true;
        }

        /// <summary>
        /// The value required in bits 0-5 of byte 4, checked by FromBytes and written as a literal
        /// 3 by ToBytes.
        /// </summary>
        public static byte FormatVersionBle { get; } = 3;

        /// <summary>
        /// Shown by ToString. The wire value, 0 in bits 6-7 of byte 4, is a literal in ToBytes and
        /// FromBytes.
        /// </summary>
        public static WirelessPerformanceLogRecordTypes RecordType { get; } = WirelessPerformanceLogRecordTypes.Startup;

        /// <summary>
        /// Writes fields at the offsets FromBytes reads them from, then zero-pads the 21 bytes to
        /// 26. A two-byte list argument of any other length throws ArgumentOutOfRangeException
        /// before the build finishes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DateTimeOffset dateTime, byte maxSimultaneousConnections, bool bondsUpdated, IReadOnlyList<byte> bondedDevicesBitmask, byte percentConnectionTimePhone, byte percentConnectionTimeMobileApp, byte percentConnectionTimeOtherHa, byte numDisconnects, byte numStreamStarts, byte side, byte packetErrorRateMaximum, byte packetErrorRateAverage, byte gfpKeyWriteCount, bool gfpAccountKeyIsNonZero, byte gfpEventMask, IReadOnlyList<byte> minimumFreeHeap, IReadOnlyList<byte> minimumUnusedStack, BleTaskIds taskId)
        {
            List<byte> result = new List<byte>();
            // Whole seconds since UtcEpoch, truncated by the uint cast and written big-endian. For
            // example, 300.5 s gives 00 00 01 2C.
            result.AddRange(((uint)dateTime.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            byte packed = 0;
            // Byte 4 is version 3 in bits 0-5 with record type 0 in bits 6-7, giving 0x03.
            packed = (byte)(packed | (3 & 63));
            packed = (byte)(packed | 0 << 6);
            result.Add(packed);
            packed = 0;
            // Byte 5 takes the connection count as is, then sets bit 7 for bondsUpdated. For
            // example, 3 connections with bondsUpdated true gives 0x83.
            packed = (byte)(packed | maxSimultaneousConnections);
            if (bondsUpdated) packed = (byte)(packed | 128);
            result.Add(packed);
            if (bondedDevicesBitmask.Count != 2) throw new ArgumentOutOfRangeException(nameof(bondedDevicesBitmask), FormattableString.Invariant($"Invalid data length of '{bondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            result.AddRange(bondedDevicesBitmask);
            if (bondedDevicesBitmask.Count < 1) result.AddRange(new byte[1-bondedDevicesBitmask.Count*2]);
            // Offsets 8 to 12 each take one byte: the three percentages, the disconnect count and
            // the stream-start count.
            result.AddRange(percentConnectionTimePhone.ToBigEndianBytes(1));
            result.AddRange(percentConnectionTimeMobileApp.ToBigEndianBytes(1));
            result.AddRange(percentConnectionTimeOtherHa.ToBigEndianBytes(1));
            result.AddRange(numDisconnects.ToBigEndianBytes(1));
            result.AddRange(numStreamStarts.ToBigEndianBytes(1));
            // Offset 13 is the side byte, appended unchanged.
            result.Add(side);
            packed = 0;
            // Byte 14 takes the maximum as is and ORs the average shifted left by 4. For example,
            // maximum 1 and average 3 give 0x31.
            packed = (byte)(packed | packetErrorRateMaximum);
            packed = (byte)(packed | (packetErrorRateAverage << 4));
            result.Add(packed);
            packed = 0;
            // Byte 15 takes the write count, bit 2 for the account-key flag, and the event mask
            // shifted left by 3. For example, 1, false and 2 give 0x11.
            packed = (byte)(packed | gfpKeyWriteCount);
            if (gfpAccountKeyIsNonZero) packed = (byte)(packed | 1 << 2);
            packed = (byte)(packed | (gfpEventMask << 3));
            result.Add(packed);
            // Heap bytes go at 16-17 and stack bytes at 18-19, each list checked for two elements
            // first.
            if (minimumFreeHeap.Count != 2) throw new ArgumentOutOfRangeException(nameof(minimumFreeHeap), FormattableString.Invariant($"Invalid data length of '{minimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            result.AddRange(minimumFreeHeap);
            if (minimumFreeHeap.Count < 1) result.AddRange(new byte[1-minimumFreeHeap.Count*2]);
            if (minimumUnusedStack.Count != 2) throw new ArgumentOutOfRangeException(nameof(minimumUnusedStack), FormattableString.Invariant($"Invalid data length of '{minimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            result.AddRange(minimumUnusedStack);
            if (minimumUnusedStack.Count < 1) result.AddRange(new byte[1-minimumUnusedStack.Count*2]);
            // Offset 20 takes the task id's integer value as one byte.
            result.AddRange(((int)taskId).ToBigEndianBytes(1));
            // Offsets 21-25 are filled with zeros to reach the frame size.
            if (result.Count < 26) result.AddRange(new byte[26-result.Count]);
            return result;
        }

        /// <summary>
        /// Decodes fixed offsets. Missing trailing fields become zero, false or Array.Empty, while
        /// byte 4 is read without a length test, so at least five bytes are expected.
        /// </summary>
        public static (DateTimeOffset dateTime, byte maxSimultaneousConnections, bool bondsUpdated, IReadOnlyList<byte> bondedDevicesBitmask, byte percentConnectionTimePhone, byte percentConnectionTimeMobileApp, byte percentConnectionTimeOtherHa, byte numDisconnects, byte numStreamStarts, byte side, byte packetErrorRateMaximum, byte packetErrorRateAverage, byte gfpKeyWriteCount, bool gfpAccountKeyIsNonZero, byte gfpEventMask, IReadOnlyList<byte> minimumFreeHeap, IReadOnlyList<byte> minimumUnusedStack, BleTaskIds taskId) FromBytes(ArraySegment<byte> bytes)
        {
            // Bytes 0-3 as an unsigned seconds count added to UtcEpoch; ToBytes writes the
            // matching big-endian value.
            DateTimeOffset dateTime = bytes.Count < 4 ? DateTimeOffset.MinValue : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(0, true));
            // Bits 0-5 of byte 4 must equal 3. For example, 0x03 & 63 = 3 passes.
            if ((byte)(bytes.Array[bytes.Offset+4] & 63) != FormatVersionBle) throw new PiccoloProtocolCommandException("Unexpected formatVersionBle value");
            // Bits 6-7 of byte 4 must be 0. For example, 0x03 & 192 = 0 passes, while a periodic
            // record's 0x43 gives 1 and throws.
            if ((byte)(bytes.Array[bytes.Offset+4] & 192) >> 6 != 0) throw new PiccoloProtocolCommandException("Unexpected recordType value");
            // Byte 5 is split into two values: 0x83 yields 3 connections here and bondsUpdated
            // true on the next line.
            byte maxSimultaneousConnections = bytes.Count < 6 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset+5]) & 127);
            bool bondsUpdated = bytes.Count >= 6 && (bytes.Array[bytes.Offset+5] & 128) != 0;
            // Bitmask bytes at offsets 6-7. An empty array for a short segment makes the
            // constructor throw.
            byte[] bondedDevicesBitmask = bytes.Count < 8 ? Array.Empty<byte>() : bytes.TakeRange(6, 8).ToArray();
            byte percentConnectionTimePhone = bytes.Count < 9 ? (byte)0 : bytes.Array[bytes.Offset+8];
            byte percentConnectionTimeMobileApp = bytes.Count < 10 ? (byte)0 : bytes.Array[bytes.Offset+9];
            byte percentConnectionTimeOtherHa = bytes.Count < 11 ? (byte)0 : bytes.Array[bytes.Offset+10];
            byte numDisconnects = bytes.Count < 12 ? (byte)0 : bytes.Array[bytes.Offset+11];
            byte numStreamStarts = bytes.Count < 13 ? (byte)0 : bytes.Array[bytes.Offset+12];
            byte side = bytes.Count < 14 ? (byte)0 : bytes.Array[bytes.Offset+13];
            // Byte 14 is split into nibbles: 0x31 yields maximum 1 and average 3.
            byte packetErrorRateMaximum = bytes.Count < 15 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset+14]) & 15);
            byte packetErrorRateAverage = bytes.Count < 15 ? (byte)0 : (byte)(((byte)(bytes.Array[bytes.Offset+14]) & 240) >> 4);
            // Byte 15 is split into bit fields: 0x11 (0001 0001) yields write count 1, account-key
            // flag false and event mask 2.
            byte gfpKeyWriteCount = bytes.Count < 16 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset+15]) & 3);
            bool gfpAccountKeyIsNonZero = bytes.Count >= 16 && (bytes.Array[bytes.Offset+15] & 4) != 0;
            byte gfpEventMask = bytes.Count < 16 ? (byte)0 : (byte)(((byte)(bytes.Array[bytes.Offset+15]) & 248) >> 3);
            // Raw two-byte arrays from offsets 16-17 and 18-19, not converted to integers.
            byte[] minimumFreeHeap = bytes.Count < 18 ? Array.Empty<byte>() : bytes.TakeRange(16, 18).ToArray();
            byte[] minimumUnusedStack = bytes.Count < 20 ? Array.Empty<byte>() : bytes.TakeRange(18, 20).ToArray();
            // Byte 20, or 0 when the segment has 20 bytes or fewer.
            BleTaskIds taskId = bytes.Count < 21 ? (BleTaskIds)0 : (BleTaskIds)bytes.Array[bytes.Offset+20];
            return (dateTime, maxSimultaneousConnections, bondsUpdated, bondedDevicesBitmask, percentConnectionTimePhone, percentConnectionTimeMobileApp, percentConnectionTimeOtherHa, numDisconnects, numStreamStarts, side, packetErrorRateMaximum, packetErrorRateAverage, gfpKeyWriteCount, gfpAccountKeyIsNonZero, gfpEventMask, minimumFreeHeap, minimumUnusedStack, taskId);
        }

        /// <summary>
        /// Returns bytes.Count / numBytesPerFrame frames. For example, 60 bytes at 21 per frame
        /// gives 2 frames, and the last 18 bytes are dropped.
        /// </summary>
        public static IAfsReadWirelessPerformanceLogV1StartupFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // Sized by integer division, so the partial-frame check below keeps every write inside
            // this array.
            var frames = new AfsReadWirelessPerformanceLogV1StartupFrame[bytes.Count / numBytesPerFrame];
            var count = 0;
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Leaves the loop on a trailing partial frame.
                if (bytes.Count - i < numBytesPerFrame) break;
                ArraySegment<byte> segment;
                // A frame under 26 bytes is copied into a zeroed 26-byte buffer. A 17-byte frame
                // then decodes its heap and stack bytes as zeros instead of throwing on length.
                if (numBytesPerFrame < 26)
                {
                    var buffer = new byte[26];
                    Array.Copy(bytes.Array, bytes.Offset+i, buffer, 0, numBytesPerFrame);
                    segment = new ArraySegment<byte>(buffer);
                }
                else
                {
                    // A frame of 26 bytes or more is a view over the caller's array, and its bytes
                    // past offset 20 are ignored.
                    segment = new ArraySegment<byte>(bytes.Array, bytes.Offset+i, numBytesPerFrame);
                }
                frames[count++] = new AfsReadWirelessPerformanceLogV1StartupFrame(segment);
            }
            return frames;
        }

        /// <summary>
        /// Compares the decoded properties one by one, with lists compared element by element.
        /// Padding and raw length do not affect equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as AfsReadWirelessPerformanceLogV1StartupFrame;
            if (other == null) return false;
            return Equals(DateTime, other.DateTime) && Equals(MaxSimultaneousConnections, other.MaxSimultaneousConnections) && Equals(BondsUpdated, other.BondsUpdated) && BondedDevicesBitmask.SequenceEqual(other.BondedDevicesBitmask) && Equals(PercentConnectionTimePhone, other.PercentConnectionTimePhone) && Equals(PercentConnectionTimeMobileApp, other.PercentConnectionTimeMobileApp) && Equals(PercentConnectionTimeOtherHa, other.PercentConnectionTimeOtherHa) && Equals(NumDisconnects, other.NumDisconnects) && Equals(NumStreamStarts, other.NumStreamStarts) && Equals(Side, other.Side) && Equals(PacketErrorRateMaximum, other.PacketErrorRateMaximum) && Equals(PacketErrorRateAverage, other.PacketErrorRateAverage) && Equals(GfpKeyWriteCount, other.GfpKeyWriteCount) && Equals(GfpAccountKeyIsNonZero, other.GfpAccountKeyIsNonZero) && Equals(GfpEventMask, other.GfpEventMask) && MinimumFreeHeap.SequenceEqual(other.MinimumFreeHeap) && MinimumUnusedStack.SequenceEqual(other.MinimumUnusedStack) && Equals(TaskId, other.TaskId);
        }

        /// <summary>
        /// Hashes the same properties Equals uses. The XOR of the terms makes the result
        /// independent of their order.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(0 ^ (DateTime.GetHashCode() * 397) ^ (MaxSimultaneousConnections.GetHashCode() * 397) ^ (BondsUpdated.GetHashCode() * 397) ^ (EnumerableExtensions.GetHashCode<byte>(BondedDevicesBitmask) * 397) ^ (PercentConnectionTimePhone.GetHashCode() * 397) ^ (PercentConnectionTimeMobileApp.GetHashCode() * 397) ^ (PercentConnectionTimeOtherHa.GetHashCode() * 397) ^ (NumDisconnects.GetHashCode() * 397) ^ (NumStreamStarts.GetHashCode() * 397) ^ (Side.GetHashCode() * 397) ^ (PacketErrorRateMaximum.GetHashCode() * 397) ^ (PacketErrorRateAverage.GetHashCode() * 397) ^ (GfpKeyWriteCount.GetHashCode() * 397) ^ (GfpAccountKeyIsNonZero.GetHashCode() * 397) ^ (GfpEventMask.GetHashCode() * 397) ^ (EnumerableExtensions.GetHashCode<byte>(MinimumFreeHeap) * 397) ^ (EnumerableExtensions.GetHashCode<byte>(MinimumUnusedStack) * 397) ^ (TaskId.GetHashCode() * 397));
        }

        /// <summary>
        /// Builds a single line naming each property, with list properties shown as a bracketed
        /// count followed by space-separated hex bytes.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("AfsReadWirelessPerformanceLogV1StartupFrame(");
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
        /// Returns the segment given to the constructor, including any bytes past offset 20, not a
        /// fresh ToBytes encoding.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This class returns itself for the startup and startup-base kinds and null for the
        /// periodic kinds and both V2 kinds.
        /// </summary>
        public IAfsReadWirelessPerformanceLogV1StartupFrame AsStartupFrame()
        {
            return this;
        }

        public IAfsReadWirelessPerformanceLogV1PeriodicFrame AsPeriodicFrame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1PeriodicV2Frame AsPeriodicV2Frame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1StartupV2Frame AsStartupV2Frame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1StartupBaseFrame AsStartupBaseFrame()
        {
            return this;
        }

        public IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame AsPeriodicBaseFrame()
        {
            return null;
        }
    }
}
