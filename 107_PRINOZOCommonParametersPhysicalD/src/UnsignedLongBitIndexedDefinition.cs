/*
 * Maps a ulong parameter to a field of integerBits bits that starts at a chosen bit of the byte at
 * byteOffset and continues into later bytes. The constructor splits the field into per-byte bit
 * ranges, masks and shifts. Decoding masks each byte read and shifts it into a ulong, encoding
 * shifts the clamped value back into one byte per range, and QuantizeValue chains the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class UnsignedLongBitIndexedDefinition : ParameterDefinition<ulong>
    {
        public UnsignedLongBitIndexedDefinition(int byteOffset,
                                                byte mostSignificantBitIndex, byte integerBits,
                                                bool isReadOnly = false,
                                                ulong minValue = ulong.MinValue,
                                                ulong maxValue = ulong.MaxValue,
                                                ulong? defaultValue = null)
          : base(isReadOnly)
        {
            // The index counts from 0 at the byte's bottom bit to 7 at its top; 7 minus the index
            // is the number of unused bits above the field, so 7 becomes 0.
            if (mostSignificantBitIndex > 7)
            {
                throw new ArgumentOutOfRangeException(nameof(mostSignificantBitIndex), mostSignificantBitIndex, "Value must not be greater than 7");
            }
            mostSignificantBitIndex = (byte) (7 - mostSignificantBitIndex);

            _byteOffset = byteOffset;
            var totalIntegerBits = 0;
            var unassignedIntegerBits = integerBits;
            var rawByteIndex = 0;
            // Trace for byteOffset 2, mostSignificantBitIndex 7, integerBits 12: pass one takes
            // all 8 bits of byte 2, shift 4, bit range 16 length 8, mask 0xFF; pass two takes 4
            // bits of byte 3, shift 12 - 16 = -4, bit range 28 length 4, mask 0xF0.
            while (unassignedIntegerBits > 0)
            {
                var rawByteLsbIndex = mostSignificantBitIndex;
                totalIntegerBits += (8 - rawByteLsbIndex);
                var rawByteMsbIndex = rawByteLsbIndex + Math.Min(8 - rawByteLsbIndex, unassignedIntegerBits);
                // Only the final chunk can get a shift of zero or below, which DecodeValue and
                // CreateBufferSegment apply in the opposite direction by its magnitude.
                _leftShifts.Add(integerBits - totalIntegerBits);
                _bitRanges.Add(new AddressRange((_byteOffset + rawByteIndex) * 8 + 8 - rawByteMsbIndex, rawByteMsbIndex - rawByteLsbIndex, AddressUnit.Bit));
                var bitsToKeepMask = 0xFF >> rawByteLsbIndex;
                var bitsToDiscardMask = 0xFF << (8 - rawByteMsbIndex);
                _masks.Add((byte) (bitsToKeepMask & bitsToDiscardMask));
                unassignedIntegerBits -= (byte) (rawByteMsbIndex - rawByteLsbIndex);
                // Later bytes contribute starting from their top bit.
                mostSignificantBitIndex = 0;
                rawByteIndex++;
            }
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue ?? minValue;
        }

        /// <summary>
        /// Created lazily from _bitRanges and kept for later calls.
        /// </summary>
        private AddressRangeCollection ConsolidatedBitRanges =>
          _consolidatedBitRanges ?? (_consolidatedBitRanges = new AddressRangeCollection(_bitRanges));

        public override ulong MinValue { get; }
        public override ulong MaxValue { get; }
        public override ulong DefaultValue { get; }

        public override int ElementCount => 1;

        public override IEnumerable<AddressRange> GetAddressRanges()
        {
            return ConsolidatedBitRanges;
        }

        public override ulong DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            outOfRange = outOfRange ?? DiscardOutOfRangeEvent;
            ulong result = 0;
            var bitBytes = memory.Read(ConsolidatedBitRanges);
            for (var i = 0; i < _masks.Count; i++)
            {
                if (_leftShifts[i] > 0)
                {
                    // The masked byte is widened to ulong before shifting, so shifts past 31 keep
                    // their bits. In the trace, bytes 0x12 and 0x34 give (0x12 << 4) + (0x30 >> 4)
                    // = 0x123.
                    result += (ulong) (bitBytes[i] & _masks[i]) << _leftShifts[i];
                }
                else
                {
                    result += (ulong) (bitBytes[i] & _masks[i]) >> Math.Abs(_leftShifts[i]);
                }
            }

            // A read value outside MinValue..MaxValue is reported as a Read operation and replaced
            // by the nearer bound.
            if (result > MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Read, result, MinValue, MaxValue);
                result = MaxValue;
            }
            else if (result < MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Read, result, MinValue, MaxValue);
                result = MinValue;
            }

            return result;
        }

        public override IBufferSegment[] EncodeValue(ulong value, OutOfRangeCallback outOfRange)
        {
            // Read-only: no segments and no callback.
            if (IsReadOnly)
            {
                return new IBufferSegment[0];
            }

            outOfRange = outOfRange ?? DiscardOutOfRangeEvent;

            if (value > MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                value = MaxValue;
            }
            else if (value < MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                value = MinValue;
            }

            // ToArray evaluates the Select immediately, turning each range into one encoded byte.
            var exceptionProneResult = _bitRanges
              .Select((range, i) => CreateBufferSegment(range, i, value));
            return exceptionProneResult.ToArray();
        }

        public override ulong QuantizeValue(ulong value, OutOfRangeCallback outOfRangeCallback)
        {
            // Decoding the encoded bytes keeps only the field's width, so in the trace 0x1FFF
            // encodes to 0xFF and 0xF0 and comes back as 0xFFF.
            var encodedValue = EncodeValue(value, outOfRangeCallback);
            IRandomAccessBuffer buffer = new ArrayBackedRandomAccessBuffer(encodedValue);
            return DecodeValue(buffer, outOfRangeCallback);
        }

        private IBufferSegment CreateBufferSegment(AddressRange range, int index, ulong value)
        {
            // For 0x123 in the trace, byte 2 gets (byte)(0x123 >> 4) = 0x12 and byte 3 gets
            // (byte)(0x123 << 4) = 0x30; the cast keeps the low eight bits.
            return new BufferSegment(range, new[] { (byte) (_leftShifts[index] > 0 ? value >> _leftShifts[index] : value << Math.Abs(_leftShifts[index])) }, true);
        }

        public override int ByteOffset => _byteOffset;

        /// <summary>
        /// ByteSize counts the bytes the field touches, which is 2 in the trace.
        /// </summary>
        public override int ByteSize => _masks.Count;

        public override int WordByteSize => 1;

        public override ulong Cast(object obj)
        {
            return Convert.ToUInt64(obj, System.Globalization.CultureInfo.InvariantCulture);
        }

        private readonly int _byteOffset;
        private readonly List<int> _leftShifts = new List<int>();
        private readonly List<byte> _masks = new List<byte>();
        private readonly List<AddressRange> _bitRanges = new List<AddressRange>();
        private AddressRangeCollection _consolidatedBitRanges;
    }
}
