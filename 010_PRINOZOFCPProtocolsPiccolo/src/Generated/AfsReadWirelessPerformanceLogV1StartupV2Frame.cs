/*
 * Decodes, checks and encodes one fixed-layout startup record of a wireless performance log. The
 * constructor passes a byte segment to FromBytes, keeps the segment for GetBytes, copies each
 * decoded field into a get-only property and then range-checks those properties, throwing on the
 * first one that is out of range. ToBytes is the static inverse: it packs the same fields into
 * bytes 0–22 using bit fields and pads the result with zeros to 26 bytes. ArrayFromBytes cuts a
 * buffer of back-to-back records into frames and widens records shorter than 26 bytes, so fields
 * that were not sent decode as zero. Equals, GetHashCode and ToString work on the decoded
 * properties, not on the raw bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo;
    using CommonParameters = PRINOZO.Common.Parameters.LogicalDefinitions;

    /// <summary>
    /// Every property is get-only and set in the constructor, so any instance that exists has
    /// passed both the format checks in FromBytes and the range checks below.
    /// </summary>
    internal class AfsReadWirelessPerformanceLogV1StartupV2Frame : IAfsReadWirelessPerformanceLogV1StartupV2Frame
    {
        /// <summary>
        /// Holds the segment that was passed in, not a copy. When ArrayFromBytes did not pad the
        /// record, the segment shares the caller's array, so later writes to that array show
        /// through GetBytes but not through the properties already decoded.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes throws PiccoloProtocolCommandException if byte 4 does not carry
        /// FormatVersionBle and the Startup record type. Otherwise any trailing field the segment
        /// is too short for comes back as zero, false or an empty list.
        /// </summary>
        public AfsReadWirelessPerformanceLogV1StartupV2Frame(ArraySegment<byte> rawBytes)
        {
            (
                DateTimeOffset dateTime,
                byte maxSimultaneousConnections,
                bool bondsUpdated,
                IReadOnlyList<byte> bondedDevicesBitmask,
                byte percentConnectionTimePhone,
                byte percentConnectionTimeMobileApp,
                byte percentConnectionTimeOtherHa,
                byte numDisconnects,
                byte numStreamStartsBroadcast,
                byte numStreamStartsNonBroadcast,
                byte side,
                byte packetErrorRateMaximum,
                byte packetErrorRateAverage,
                byte gfpKeyWriteCount,
                bool gfpAccountKeyIsNonZero,
                byte gfpEventMask,
                IReadOnlyList<byte> minimumFreeHeap,
                IReadOnlyList<byte> minimumUnusedStack,
                BleTaskIds taskId,
                byte percentTimeStreaming
            ) = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            DateTime = dateTime;
            MaxSimultaneousConnections = maxSimultaneousConnections;
            BondsUpdated = bondsUpdated;
            BondedDevicesBitmask = bondedDevicesBitmask;
            PercentConnectionTimePhone = percentConnectionTimePhone;
            PercentConnectionTimeMobileApp = percentConnectionTimeMobileApp;
            PercentConnectionTimeOtherHa = percentConnectionTimeOtherHa;
            NumDisconnects = numDisconnects;
            NumStreamStartsBroadcast = numStreamStartsBroadcast;
            NumStreamStartsNonBroadcast = numStreamStartsNonBroadcast;
            Side = side;
            PacketErrorRateMaximum = packetErrorRateMaximum;
            PacketErrorRateAverage = packetErrorRateAverage;
            GfpKeyWriteCount = gfpKeyWriteCount;
            GfpAccountKeyIsNonZero = gfpAccountKeyIsNonZero;
            GfpEventMask = gfpEventMask;
            MinimumFreeHeap = minimumFreeHeap;
            MinimumUnusedStack = minimumUnusedStack;
            TaskId = taskId;
            PercentTimeStreaming = percentTimeStreaming;

            // Checks run only after every property is set, so they test the decoded values. Bounds
            // are inclusive, and 0–127 here is the full range of the 7-bit field.
            MaxSimultaneousConnections
                .ThrowIfOutOfBounds(0, 127);
            // A segment shorter than 8 bytes decodes this list as empty, so short input fails here
            // with a count of 0 rather than in FromBytes.
            if (2 != BondedDevicesBitmask.Count)
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(BondedDevicesBitmask),
                    message: FormattableString.Invariant($"Invalid data length of '{BondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            // The three connection-time shares are each limited to 0–100 on their own; nothing
            // checks their sum.
            PercentConnectionTimePhone
                .ThrowIfOutOfBounds(0, 100);
            PercentConnectionTimeMobileApp
                .ThrowIfOutOfBounds(0, 100);
            PercentConnectionTimeOtherHa
                .ThrowIfOutOfBounds(0, 100);
            NumDisconnects
                .ThrowIfOutOfBounds(0, 255);
            NumStreamStartsBroadcast
                .ThrowIfOutOfBounds(0, 255);
            NumStreamStartsNonBroadcast
                .ThrowIfOutOfBounds(0, 255);
            // Each packet error rate occupies one nibble of byte 15, so 0–15 is the whole field.
            PacketErrorRateMaximum
                .ThrowIfOutOfBounds(0, 15);
            PacketErrorRateAverage
                .ThrowIfOutOfBounds(0, 15);
            // Two-bit field in byte 16, so 0–3.
            GfpKeyWriteCount
                .ThrowIfOutOfBounds(0, 3);
            // Five-bit field in the top of byte 16, so 0–31.
            GfpEventMask
                .ThrowIfOutOfBounds(0, 31);
            // This list is empty when the segment is under 19 bytes, and MinimumUnusedStack below
            // is empty under 21 bytes; either case fails here with a count of 0.
            if (2 != MinimumFreeHeap.Count)
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(MinimumFreeHeap),
                    message: FormattableString.Invariant($"Invalid data length of '{MinimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            if (2 != MinimumUnusedStack.Count)
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(MinimumUnusedStack),
                    message: FormattableString.Invariant($"Invalid data length of '{MinimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            // Last check; Side and TaskId are kept as decoded without any range test.
            PercentTimeStreaming
                .ThrowIfOutOfBounds(0, 100);
        }

        public DateTimeOffset DateTime { get; }

        public byte MaxSimultaneousConnections { get; }

        public bool BondsUpdated { get; }

        /// <summary>
        /// Always exactly 2 bytes (offsets 6 and 7) in a constructed frame, kept as raw bytes
        /// rather than converted to a number.
        /// </summary>
        public IReadOnlyList<byte> BondedDevicesBitmask { get; }

        public byte PercentConnectionTimePhone { get; }

        public byte PercentConnectionTimeMobileApp { get; }

        public byte PercentConnectionTimeOtherHa { get; }

        public byte NumDisconnects { get; }

        public byte NumStreamStartsBroadcast { get; }

        public byte NumStreamStartsNonBroadcast { get; }

        /// <summary>
        /// Not range-checked; any byte value from offset 14 is accepted.
        /// </summary>
        public byte Side { get; }

        public byte PacketErrorRateMaximum { get; }

        public byte PacketErrorRateAverage { get; }

        public byte GfpKeyWriteCount { get; }

        public bool GfpAccountKeyIsNonZero { get; }

        public byte GfpEventMask { get; }

        public IReadOnlyList<byte> MinimumFreeHeap { get; }

        public IReadOnlyList<byte> MinimumUnusedStack { get; }

        /// <summary>
        /// Cast straight from byte 21, so the value need not match a named BleTaskIds member.
        /// </summary>
        public BleTaskIds TaskId { get; }

        public byte PercentTimeStreaming { get; }

        /// <summary>
        /// Always succeeds, because this record carries the broadcast count at byte 12.
        /// </summary>
        public bool TryGetNumStreamStartsBroadcast(out byte value)
        {
            value = NumStreamStartsBroadcast;
            return true;
        }

        /// <summary>
        /// This record has no single combined stream-start count, so this reports false with 0;
        /// callers must use the broadcast and non-broadcast properties instead.
        /// </summary>
        public bool TryGetNumStreamStarts(out byte value)
        {
            value = 0;
            return false;
        }

        /// <summary>
        /// Writes the fields in the same order and at the same offsets that FromBytes reads them.
        /// It checks only the three 2-byte lists. Other values are OR-ed into their bit fields
        /// unchecked, so callers must keep them within the constructor's ranges, or high bits spill
        /// into the neighbouring field.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DateTimeOffset dateTime, byte maxSimultaneousConnections, bool bondsUpdated, IReadOnlyList<byte> bondedDevicesBitmask, byte percentConnectionTimePhone, byte percentConnectionTimeMobileApp, byte percentConnectionTimeOtherHa, byte numDisconnects, byte numStreamStartsBroadcast, byte numStreamStartsNonBroadcast, byte side, byte packetErrorRateMaximum, byte packetErrorRateAverage, byte gfpKeyWriteCount, bool gfpAccountKeyIsNonZero, byte gfpEventMask, IReadOnlyList<byte> minimumFreeHeap, IReadOnlyList<byte> minimumUnusedStack, BleTaskIds taskId, byte percentTimeStreaming)
        {
            var InternalBytes = new List<byte>();

            // Bytes 0–3 hold whole seconds since UtcEpoch, truncated by the uint cast and written
            // most significant byte first. For example, an instant 90.7 seconds after the epoch
            // writes 00 00 00 5A.
            InternalBytes.AddRange(((uint)dateTime.Subtract(CommonParameters.DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(wordSize: 4));
            {
                // Byte 4 holds the version in the low 6 bits and the record type in the top 2,
                // matching FromBytes' masks 63 and 192; 4 | 0 gives 0x04.
                byte SizeCalculatorByte = 0;
                SizeCalculatorByte |= 4; // FormatVersionBle 
                SizeCalculatorByte |= 0; // RecordType 
                InternalBytes.Add(SizeCalculatorByte);
            }
            {
                // Byte 5 holds the connection count in bits 0–6 and bondsUpdated in bit 7. For
                // example, 5 connections with bondsUpdated gives 5 | 128 = 133 (0x85).
                byte SizeCalculatorByte = 0;
                SizeCalculatorByte |= maxSimultaneousConnections;
                if (bondsUpdated)
                    SizeCalculatorByte |= 128;
                InternalBytes.Add(SizeCalculatorByte);
            }
            // Bytes 6–7, copied as given once the length is confirmed to be 2.
            if (2 != bondedDevicesBitmask.Count)
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(bondedDevicesBitmask),
                    message: FormattableString.Invariant($"Invalid data length of '{bondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            InternalBytes.AddRange(bondedDevicesBitmask);
            // Bytes 8–13 hold one byte per value, in the order FromBytes reads offsets 8 through
            // 13.
            InternalBytes.AddRange(percentConnectionTimePhone.ToBigEndianBytes(1));
            InternalBytes.AddRange(percentConnectionTimeMobileApp.ToBigEndianBytes(1));
            InternalBytes.AddRange(percentConnectionTimeOtherHa.ToBigEndianBytes(1));
            InternalBytes.AddRange(numDisconnects.ToBigEndianBytes(1));
            InternalBytes.AddRange(numStreamStartsBroadcast.ToBigEndianBytes(1));
            InternalBytes.AddRange(numStreamStartsNonBroadcast.ToBigEndianBytes(1));
            // Byte 14.
            InternalBytes.Add(side);
            {
                // Byte 15 holds the maximum in the low nibble and the average in the high nibble.
                // For example, maximum 3 and average 7 give 0x73.
                byte SizeCalculatorByte = 0;
                SizeCalculatorByte |= packetErrorRateMaximum;
                SizeCalculatorByte |= (byte)(packetErrorRateAverage << 4);
                InternalBytes.Add(SizeCalculatorByte);
            }
            {
                // Byte 16 holds the key write count in bits 0–1, the account-key flag in bit 2 and
                // the event mask in bits 3–7. For example, count 2, flag set and mask 5 give 2 | 4
                // | 40 = 46 (0x2E), which FromBytes splits back into 2, true and 5.
                byte SizeCalculatorByte = 0;
                SizeCalculatorByte |= gfpKeyWriteCount;
                if (gfpAccountKeyIsNonZero)
                    SizeCalculatorByte |= 4;
                SizeCalculatorByte |= (byte)(gfpEventMask << 3);
                InternalBytes.Add(SizeCalculatorByte);
            }
            // Bytes 17–18.
            if (2 != minimumFreeHeap.Count)
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(minimumFreeHeap),
                    message: FormattableString.Invariant($"Invalid data length of '{minimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            InternalBytes.AddRange(minimumFreeHeap);
            // Bytes 19–20.
            if (2 != minimumUnusedStack.Count)
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(minimumUnusedStack),
                    message: FormattableString.Invariant($"Invalid data length of '{minimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s)."));
            InternalBytes.AddRange(minimumUnusedStack);
            // Byte 21 holds the enum's integer value in a single byte.
            InternalBytes.AddRange(((int)taskId).ToBigEndianBytes(wordSize: 1));
            // Byte 22 is the last field; the list now holds 23 bytes.
            InternalBytes.AddRange(percentTimeStreaming.ToBigEndianBytes(1));

            // Once the list checks pass, exactly 23 bytes have been added, so this always appends
            // 3 zero bytes (offsets 23–25) to reach the 26-byte size that ArrayFromBytes pads
            // short input to.
            if (InternalBytes.Count < 26)
                InternalBytes.AddRange(new byte[26 - InternalBytes.Count]);

            return InternalBytes;
        }

        /// <summary>
        /// Reads each field at a fixed offset from the start of the segment, but only when the
        /// segment is long enough to hold that field; otherwise the field becomes zero, false or an
        /// empty array. Byte 4 is the only required byte: a wrong version or record type throws. No
        /// range checks are done here; the constructor adds them.
        /// </summary>
        public static (
            DateTimeOffset dateTime,
            byte maxSimultaneousConnections,
            bool bondsUpdated,
            IReadOnlyList<byte> bondedDevicesBitmask,
            byte percentConnectionTimePhone,
            byte percentConnectionTimeMobileApp,
            byte percentConnectionTimeOtherHa,
            byte numDisconnects,
            byte numStreamStartsBroadcast,
            byte numStreamStartsNonBroadcast,
            byte side,
            byte packetErrorRateMaximum,
            byte packetErrorRateAverage,
            byte gfpKeyWriteCount,
            bool gfpAccountKeyIsNonZero,
            byte gfpEventMask,
            IReadOnlyList<byte> minimumFreeHeap,
            IReadOnlyList<byte> minimumUnusedStack,
            BleTaskIds taskId,
            byte percentTimeStreaming
        ) FromBytes(ArraySegment<byte> bytes)
        {
            DateTimeOffset dateTime;
            byte maxSimultaneousConnections;
            bool bondsUpdated;
            byte[] bondedDevicesBitmask;
            byte percentConnectionTimePhone;
            byte percentConnectionTimeMobileApp;
            byte percentConnectionTimeOtherHa;
            byte numDisconnects;
            byte numStreamStartsBroadcast;
            byte numStreamStartsNonBroadcast;
            byte side;
            byte packetErrorRateMaximum;
            byte packetErrorRateAverage;
            byte gfpKeyWriteCount;
            bool gfpAccountKeyIsNonZero;
            byte gfpEventMask;
            byte[] minimumFreeHeap;
            byte[] minimumUnusedStack;
            BleTaskIds taskId;
            byte percentTimeStreaming;
            // All four time bytes must be present. A 3-byte segment yields DateTimeOffset.MinValue
            // rather than a partial time.
            if (4 <= bytes.Count)
            {
                dateTime = CommonParameters.DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(byteIndex: 0, true));
            }
            else
            {
                dateTime = DateTimeOffset.MinValue;
            }
            // The low 6 bits of byte 4 must equal FormatVersionBle. For example, 0x04 & 63 = 4
            // passes, while 0x05 throws.
            if (FormatVersionBle != (bytes.Array[bytes.Offset + 4] & 63))
                throw new PiccoloProtocolCommandException(message: "Unexpected formatVersionBle value");
            // The top 2 bits of byte 4, shifted down by 6, must decode to the Startup record type;
            // any other value throws.
            if (WirelessPerformanceLogRecordTypes.Startup != (WirelessPerformanceLogRecordTypes)((bytes.Array[bytes.Offset + 4] & 192) >> 6))
                throw new PiccoloProtocolCommandException(message: "Unexpected recordType value");
            // Each length test uses the offset just past the field, so byte 5 needs at least 6
            // bytes. Masking with 127 drops bit 7, which belongs to bondsUpdated.
            maxSimultaneousConnections = (6 <= bytes.Count ? ((byte)(bytes.Array[bytes.Offset + 5] & 127)) : (byte)0);
            bondsUpdated = ((6 <= bytes.Count) && (0 != (bytes.Array[bytes.Offset + 5] & 128)));
            // Needs 8 bytes so that both offsets 6 and 7 exist; with fewer, the result is an empty
            // array.
            bondedDevicesBitmask = (8 <= bytes.Count ? bytes.TakeRange(6, 8).ToArray() : Array.Empty<byte>());
            percentConnectionTimePhone = (9 <= bytes.Count ? bytes.Array[bytes.Offset + 8] : (byte)0);
            percentConnectionTimeMobileApp = (10 <= bytes.Count ? bytes.Array[bytes.Offset + 9] : (byte)0);
            percentConnectionTimeOtherHa = (11 <= bytes.Count ? bytes.Array[bytes.Offset + 10] : (byte)0);
            numDisconnects = (12 <= bytes.Count ? bytes.Array[bytes.Offset + 11] : (byte)0);
            numStreamStartsBroadcast = (13 <= bytes.Count ? bytes.Array[bytes.Offset + 12] : (byte)0);
            numStreamStartsNonBroadcast = (14 <= bytes.Count ? bytes.Array[bytes.Offset + 13] : (byte)0);
            side = (15 <= bytes.Count ? bytes.Array[bytes.Offset + 14] : (byte)0);
            packetErrorRateMaximum = (16 <= bytes.Count ? ((byte)(bytes.Array[bytes.Offset + 15] & 15)) : (byte)0);
            // Masks the high nibble and shifts it down, so 0x73 gives 7.
            packetErrorRateAverage = (16 <= bytes.Count ? ((byte)((byte)(bytes.Array[bytes.Offset + 15] & 240) >> 4)) : (byte)0);
            gfpKeyWriteCount = (17 <= bytes.Count ? ((byte)(bytes.Array[bytes.Offset + 16] & 3)) : (byte)0);
            gfpAccountKeyIsNonZero = ((17 <= bytes.Count) && (0 != (bytes.Array[bytes.Offset + 16] & 4)));
            // Masks bits 3–7 and shifts them down. For example, 0x2E & 248 = 40, and 40 >> 3 = 5.
            gfpEventMask = (17 <= bytes.Count ? ((byte)((byte)(bytes.Array[bytes.Offset + 16] & 248) >> 3)) : (byte)0);
            minimumFreeHeap = (19 <= bytes.Count ? bytes.TakeRange(17, 19).ToArray() : Array.Empty<byte>());
            minimumUnusedStack = (21 <= bytes.Count ? bytes.TakeRange(19, 21).ToArray() : Array.Empty<byte>());
            // A missing byte 21 gives the enum value 0.
            taskId = (BleTaskIds)(22 <= bytes.Count ? bytes.Array[bytes.Offset + 21] : 0);
            // Byte 22 is the last field read; offsets 23 and beyond are ignored.
            percentTimeStreaming = (23 <= bytes.Count ? bytes.Array[bytes.Offset + 22] : (byte)0);

            return (
                dateTime,
                maxSimultaneousConnections,
                bondsUpdated,
                bondedDevicesBitmask,
                percentConnectionTimePhone,
                percentConnectionTimeMobileApp,
                percentConnectionTimeOtherHa,
                numDisconnects,
                numStreamStartsBroadcast,
                numStreamStartsNonBroadcast,
                side,
                packetErrorRateMaximum,
                packetErrorRateAverage,
                gfpKeyWriteCount,
                gfpAccountKeyIsNonZero,
                gfpEventMask,
                minimumFreeHeap,
                minimumUnusedStack,
                taskId,
                percentTimeStreaming
            );
        }

        /// <summary>
        /// The result length is the number of whole frames in the buffer. For example, 60 bytes at
        /// 23 per frame gives 2 frames at offsets 0 and 23, and the 14 bytes from offset 46 are
        /// skipped. A numBytesPerFrame of 0 throws DivideByZeroException at the allocation. Any
        /// frame that fails decoding or range checks throws, and no array is returned.
        /// </summary>
        public static IAfsReadWirelessPerformanceLogV1StartupV2Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var Items = new AfsReadWirelessPerformanceLogV1StartupV2Frame[bytes.Count / numBytesPerFrame];
            var i = 0;
            for (var offset = 0; offset < bytes.Count; offset += numBytesPerFrame)
            {
                // Stops at a tail too short for a full frame, so the loop never fills more slots
                // than the array holds.
                if ((bytes.Count - offset) < numBytesPerFrame)
                    break;
                ArraySegment<byte> segment;
                /* In certain cases the input size of a frame is smaller than the minimum size the frame parser can accept. */
                if (26 > numBytesPerFrame)
                {
                    // A new array starts zero-filled, so fields beyond numBytesPerFrame decode as
                    // zero. That frame's GetBytes then returns all 26 bytes, padding included.
                    var buffer = new byte[26];
                    Array.Copy(sourceArray: bytes.Array, sourceIndex: bytes.Offset + offset, destinationArray: buffer, destinationIndex: 0, length: numBytesPerFrame);
                    segment = new ArraySegment<byte>(buffer);
                }
                else
                {
                    // Full-size frames wrap the caller's array without copying; any bytes past
                    // offset 22 stay in the segment but are never read.
                    segment = new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, numBytesPerFrame);
                }
                Items[i++] = new AfsReadWirelessPerformanceLogV1StartupV2Frame(segment);
            }
            return Items;
        }

        /// <summary>
        /// Compares decoded properties only, so raw bytes such as padding or anything past offset
        /// 22 play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            // Matches only this concrete class, so another implementation of the interface holding
            // the same values is not equal.
            if (!(obj is AfsReadWirelessPerformanceLogV1StartupV2Frame other))
                return false;

            // The byte-list properties are compared by content, so two frames decoded
            // separately from identical bytes compare equal.
            return
                Equals(DateTime, other.DateTime) &&
                Equals(MaxSimultaneousConnections, other.MaxSimultaneousConnections) &&
                Equals(BondsUpdated, other.BondsUpdated) &&
                BondedDevicesBitmask.SequenceEqual(other.BondedDevicesBitmask) &&
                Equals(PercentConnectionTimePhone, other.PercentConnectionTimePhone) &&
                Equals(PercentConnectionTimeMobileApp, other.PercentConnectionTimeMobileApp) &&
                Equals(PercentConnectionTimeOtherHa, other.PercentConnectionTimeOtherHa) &&
                Equals(NumDisconnects, other.NumDisconnects) &&
                Equals(NumStreamStartsBroadcast, other.NumStreamStartsBroadcast) &&
                Equals(NumStreamStartsNonBroadcast, other.NumStreamStartsNonBroadcast) &&
                Equals(Side, other.Side) &&
                Equals(PacketErrorRateMaximum, other.PacketErrorRateMaximum) &&
                Equals(PacketErrorRateAverage, other.PacketErrorRateAverage) &&
                Equals(GfpKeyWriteCount, other.GfpKeyWriteCount) &&
                Equals(GfpAccountKeyIsNonZero, other.GfpAccountKeyIsNonZero) &&
                Equals(GfpEventMask, other.GfpEventMask) &&
                MinimumFreeHeap.SequenceEqual(other.MinimumFreeHeap) &&
                MinimumUnusedStack.SequenceEqual(other.MinimumUnusedStack) &&
                Equals(TaskId, other.TaskId) &&
                Equals(PercentTimeStreaming, other.PercentTimeStreaming)
                ;
        }

        /// <summary>
        /// Uses the same fields as Equals, so equal frames always produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked makes the multiplications by 397 wrap on overflow instead of throwing
            // under checked arithmetic.
            unchecked
            {
                // Every term is multiplied by the same 397 and XORed, so the order of the fields
                // does not affect the hash. The byte lists hash by content, which matches how
                // Equals compares them.
                int Hash = 0;
                Hash = Hash ^ (DateTime.GetHashCode() * 397);
                Hash = Hash ^ (MaxSimultaneousConnections.GetHashCode() * 397);
                Hash = Hash ^ (BondsUpdated.GetHashCode() * 397);
                Hash = Hash ^ (EnumerableExtensions.GetHashCode<byte>(BondedDevicesBitmask) * 397);
                Hash = Hash ^ (PercentConnectionTimePhone.GetHashCode() * 397);
                Hash = Hash ^ (PercentConnectionTimeMobileApp.GetHashCode() * 397);
                Hash = Hash ^ (PercentConnectionTimeOtherHa.GetHashCode() * 397);
                Hash = Hash ^ (NumDisconnects.GetHashCode() * 397);
                Hash = Hash ^ (NumStreamStartsBroadcast.GetHashCode() * 397);
                Hash = Hash ^ (NumStreamStartsNonBroadcast.GetHashCode() * 397);
                Hash = Hash ^ (Side.GetHashCode() * 397);
                Hash = Hash ^ (PacketErrorRateMaximum.GetHashCode() * 397);
                Hash = Hash ^ (PacketErrorRateAverage.GetHashCode() * 397);
                Hash = Hash ^ (GfpKeyWriteCount.GetHashCode() * 397);
                Hash = Hash ^ (GfpAccountKeyIsNonZero.GetHashCode() * 397);
                Hash = Hash ^ (GfpEventMask.GetHashCode() * 397);
                Hash = Hash ^ (EnumerableExtensions.GetHashCode<byte>(MinimumFreeHeap) * 397);
                Hash = Hash ^ (EnumerableExtensions.GetHashCode<byte>(MinimumUnusedStack) * 397);
                Hash = Hash ^ (TaskId.GetHashCode() * 397);
                Hash = Hash ^ (PercentTimeStreaming.GetHashCode() * 397);
                return Hash;
            }
        }

        /// <summary>
        /// Lists every field in wire order, including the static FormatVersionBle and RecordType.
        /// Each byte list appears as its count in brackets followed by its bytes in hex, separated
        /// by spaces.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadWirelessPerformanceLogV1StartupV2Frame(");
            _ = DateTime;
            stringBuilder.Append($"DateTime: {DateTime}");
            stringBuilder.Append($", FormatVersionBle: {FormatVersionBle}");
            stringBuilder.Append($", RecordType: {RecordType}");
            stringBuilder.Append($", MaxSimultaneousConnections: {MaxSimultaneousConnections}");
            stringBuilder.Append($", BondsUpdated: {BondsUpdated}");
            stringBuilder.Append($", BondedDevicesBitmask: [{BondedDevicesBitmask.Count}] {BondedDevicesBitmask.ToHexString(" ")}");
            stringBuilder.Append($", PercentConnectionTimePhone: {PercentConnectionTimePhone}");
            stringBuilder.Append($", PercentConnectionTimeMobileApp: {PercentConnectionTimeMobileApp}");
            stringBuilder.Append($", PercentConnectionTimeOtherHa: {PercentConnectionTimeOtherHa}");
            stringBuilder.Append($", NumDisconnects: {NumDisconnects}");
            stringBuilder.Append($", NumStreamStartsBroadcast: {NumStreamStartsBroadcast}");
            stringBuilder.Append($", NumStreamStartsNonBroadcast: {NumStreamStartsNonBroadcast}");
            stringBuilder.Append($", Side: {Side}");
            stringBuilder.Append($", PacketErrorRateMaximum: {PacketErrorRateMaximum}");
            stringBuilder.Append($", PacketErrorRateAverage: {PacketErrorRateAverage}");
            stringBuilder.Append($", GfpKeyWriteCount: {GfpKeyWriteCount}");
            stringBuilder.Append($", GfpAccountKeyIsNonZero: {GfpAccountKeyIsNonZero}");
            stringBuilder.Append($", GfpEventMask: {GfpEventMask}");
            stringBuilder.Append($", MinimumFreeHeap: [{MinimumFreeHeap.Count}] {MinimumFreeHeap.ToHexString(" ")}");
            stringBuilder.Append($", MinimumUnusedStack: [{MinimumUnusedStack.Count}] {MinimumUnusedStack.ToHexString(" ")}");
            stringBuilder.Append($", TaskId: {TaskId}");
            stringBuilder.Append($", PercentTimeStreaming: {PercentTimeStreaming}");
            stringBuilder.Append(')');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the stored segment, not a re-encoding through ToBytes, so its length is whatever
        /// the constructor received.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The As methods let a caller pick the record kind without casting. This frame returns
        /// itself for the startup-V2 and startup-base views and null for all others.
        /// </summary>
        public IAfsReadWirelessPerformanceLogV1StartupV2Frame AsStartupV2Frame()
        {
            return this;
        }

        /// <summary>
        /// Null tells the caller this record is not a periodic one.
        /// </summary>
        public IAfsReadWirelessPerformanceLogV1PeriodicFrame AsPeriodicFrame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1PeriodicV2Frame AsPeriodicV2Frame()
        {
            return null;
        }

        public IAfsReadWirelessPerformanceLogV1StartupFrame AsStartupFrame()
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

        /// <summary>
        /// FromBytes compares the low 6 bits of byte 4 against this value, and ToBytes writes the
        /// same 4 there.
        /// </summary>
        public static byte FormatVersionBle { get; } = /* 4 */ 4;
        /// <summary>
        /// FromBytes requires the top 2 bits of byte 4 to decode to this value, and ToString prints
        /// it.
        /// </summary>
        public static WirelessPerformanceLogRecordTypes RecordType { get; } = WirelessPerformanceLogRecordTypes.Startup;
    }
}
