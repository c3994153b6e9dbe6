/*
 * Decodes, encodes and compares a fixed 10-byte record: byte 0 holds a single flag in bit 0, and
 * bytes 1 through 9 are an opaque 9-byte payload exposed as PacketErrorRate. The constructor
 * decodes through the static FromBytes and keeps the original segment, which GetBytes later
 * returns. ToBytes builds the same layout from values, and ArrayFromBytes cuts a buffer into
 * consecutive 10-byte records. Equality and hashing use the flag and the payload content, not the
 * raw segment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [DebuggerDisplay("DataFlagStreamStart: {DataFlagStreamStart}, PacketErrorRate: {PacketErrorRate}", Name = "MmsBleStreamStatisticsModalityV1Frame")]
    internal class MmsBleStreamStatisticsModalityV1Frame
        : IMmsBleStreamStatisticsModalityV1Frame
    {
        /// <summary>
        /// The exact segment passed to the constructor. ArraySegment is a view over the caller's
        /// array, so later changes to that array show through GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public MmsBleStreamStatisticsModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            // Decoding goes through the static FromBytes, so the constructor and external callers
            // share one decoder. FromBytes rejects a payload shorter than 9 bytes; the check below
            // also rejects one longer than 9.
            var parsed = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            DataFlagStreamStart = parsed.DataFlagStreamStart;
            PacketErrorRate = parsed.PacketErrorRate;

            if (PacketErrorRate.Count != 9)
            {
                throw new ArgumentOutOfRangeException(nameof(PacketErrorRate), FormattableString.Invariant($"Invalid data length of '{PacketErrorRate.Count}'. The buffer should have at least 9 byte(s) and at most 9 byte(s)."));
            }
        }

        /// <inheritdoc cref="IMmsBleStreamStatisticsModalityV1Frame.DataFlagStreamStart" />>
        public bool DataFlagStreamStart { get; }

        /// <inheritdoc cref="IMmsBleStreamStatisticsModalityV1Frame.PacketErrorRate" />>
        public IReadOnlyList<byte> PacketErrorRate { get; }

        /// <inheritdoc cref="IMmsBleStreamStatisticsModalityV1Frame.ToBytes" />>
        public static IReadOnlyList<byte> ToBytes(bool dataFlagStreamStart, IReadOnlyList<byte> packetErrorRate)
        {
            // Output layout: a flag byte (bit 0 only, other bits zero) followed by the 9 payload
            // bytes. For example, true plus nine 0x00 bytes gives 0x01 followed by nine 0x00, 10
            // bytes in all.
            var bytes = new List<byte>();

            var bitfieldVar = 0;

            if (dataFlagStreamStart)
            {
                bitfieldVar |= 0x01;
            }

            bytes.Add((byte)bitfieldVar);

            // The length is checked after the flag byte is added, but the exception is thrown
            // before anything is returned, so a wrong-sized payload never produces partial output.
            if (packetErrorRate.Count != 9)
            {
                throw new ArgumentOutOfRangeException(nameof(packetErrorRate), FormattableString.Invariant($"Invalid data length of '{packetErrorRate.Count}'. The buffer should have at least 9 byte(s) and at most 9 byte(s)."));
            }

            bytes.AddRange(packetErrorRate);

            // With a valid 9-byte payload the list already holds 10 bytes, so no zero padding is
            // added here.
            if (bytes.Count < (10))
            {
                bytes.AddRange(new byte[(10) - bytes.Count]);
            }

            return bytes;
        }

        /// <inheritdoc cref="IMmsBleStreamStatisticsModalityV1Frame.FromBytes" />>
        public static (bool DataFlagStreamStart, IReadOnlyList<byte> PacketErrorRate) FromBytes(ArraySegment<byte> bytes)
        {
            // Only bit 0 of the segment's first byte is read; bits 1 to 7 are ignored. Indexing
            // goes through bytes.Array with bytes.Offset, so positions are relative to the segment
            // start, not the array start.
            var dataFlagStreamStartVar = (bytes.Array[bytes.Offset] & 0x01) != 0;
            // The payload starts at index 1 of the segment, right after the flag byte.
            var packetErrorRateVar = bytes.TakeRange(1, 10).ToArray();

            if (packetErrorRateVar.Length < 9)
            {
                throw new ArgumentOutOfRangeException("packetErrorRate", FormattableString.Invariant($"Bytes count is less than expected array length 9."));
            }

            return (dataFlagStreamStartVar, packetErrorRateVar);
        }

        /// <inheritdoc cref="IMmsBleStreamStatisticsModalityV1Frame.ArrayFromBytes" />>
        public static IMmsBleStreamStatisticsModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Integer division drops a partial trailing record. For example, 25 bytes give 2
            // records at offsets 0 and 10, and the last 5 bytes are ignored.
            var count = bytes.Count / 10;
            var structs = new MmsBleStreamStatisticsModalityV1Frame[count];

            var structIndex = 0;
            for (var offset = 0; offset < bytes.Count; offset += 10)
            {
                var remainingBytes = bytes.Count - offset;
                if (remainingBytes < 10)
                {
                    break;
                }

                // Each record is a new 10-byte view over the same array, so parsed frames share
                // the input buffer instead of copying it. An exception from the constructor stops
                // the whole loop.
                structs[structIndex++] = new MmsBleStreamStatisticsModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 10));
            }

            return structs;
        }

        /// <inheritdoc cref="object.Equals(object)" />>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is MmsBleStreamStatisticsModalityV1Frame other))
            {
                return false;
            }

            // PacketErrorRate is compared by content, so two frames parsed from separate buffers
            // with identical bytes compare equal.
            return (Equals(DataFlagStreamStart, other.DataFlagStreamStart))
                && (PacketErrorRate.SequenceEqual(other.PacketErrorRate));
        }

        /// <inheritdoc cref="object.GetHashCode" />>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;

                hash ^= DataFlagStreamStart.GetHashCode() * 397;

                // Likewise hashes the list's content, keeping GetHashCode consistent with Equals.
                hash ^= EnumerableExtensions.GetHashCode<byte>(PacketErrorRate) * 397;

                return hash;
            }
        }

        /// <inheritdoc cref="object.ToString" />>
        public override string ToString()
        {
            var text = new StringBuilder("MmsBleStreamStatisticsModalityV1Frame(");

            text.Append($"DataFlagStreamStart: {DataFlagStreamStart}");

            // The payload prints as its count, then each byte as two-digit hex. For example, "[9]"
            // is followed by " 0x00" nine times, and the extra space appended first leaves a
            // double space before the first byte.
            text.Append($", PacketErrorRate: [{PacketErrorRate.Count}]");
            text.Append(" ");
            for (var idx = 0; idx < PacketErrorRate.Count; idx++)
            {
                text.Append($" 0x{PacketErrorRate[idx]:X2}");
            }

            text.Append(")");

            return text.ToString();
        }

        /// <inheritdoc cref="IMmsBleStreamStatisticsModalityV1Frame.GetBytes" />>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
