/*
 * Reads and writes an unsigned integer field of integerBits bits that begins at a chosen bit of
 * one byte and may run into the following bytes. The constructor splits the field into per-byte
 * chunks, each with a bit range, a byte mask and a shift. DecodeValue masks the bytes read and
 * shifts them into one value, and EncodeValue shifts the value back out into one-byte segments.
 * Both clamp to MinValue..MaxValue and report clamps through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class UnsignedIntegerBitIndexedDefinition : ParameterDefinition<uint>
    {
        public UnsignedIntegerBitIndexedDefinition(int byteOffset,
                                                   byte mostSignificantBitIndex, byte integerBits,
                                                   bool isReadOnly = false,
                                                   uint minValue = uint.MinValue,
                                                   uint maxValue = uint.MaxValue,
                                                   uint? defaultValue = null)
          : base(isReadOnly)
        {
            // Bits of the first byte are numbered 0 at the bottom to 7 at the top; the next step
            // turns the index into the count of bits above the field, so 3 becomes 4.
            if (mostSignificantBitIndex > 7)
            {
                throw new ArgumentOutOfRangeException(nameof(mostSignificantBitIndex), mostSignificantBitIndex, "Value must not be greater than 7");
            }
            mostSignificantBitIndex = (byte) (7 - mostSignificantBitIndex);

            _byteOffset = byteOffset;
            var totalIntegerBits = 0;
            var unassignedIntegerBits = integerBits;
            var rawByteIndex = 0;
            // One pass per byte. For byteOffset 0, mostSignificantBitIndex 3, integerBits 6: pass
            // one takes 4 bits, shift 2, bit range 0 length 4, mask 0x0F; pass two takes 2 bits,
            // shift 6 - 12 = -6, bit range 14 length 2, mask 0xC0. With integerBits 0 every list
            // stays empty.
            while (unassignedIntegerBits > 0)
            {
                var rawByteLsbIndex = mostSignificantBitIndex;
                totalIntegerBits += (8 - rawByteLsbIndex);
                var rawByteMsbIndex = rawByteLsbIndex + Math.Min(8 - rawByteLsbIndex, unassignedIntegerBits);
                // A positive shift moves the masked byte left into place; only the last byte gets
                // zero or a negative value, meaning a right shift by its magnitude.
                _leftShifts.Add(integerBits - totalIntegerBits);
                _bitRanges.Add(new AddressRange((_byteOffset + rawByteIndex) * 8 + 8 - rawByteMsbIndex, rawByteMsbIndex - rawByteLsbIndex, AddressUnit.Bit));
                // bitsToDiscardMask is an int, so its bits above the low eight vanish in the byte
                // cast.
                var bitsToKeepMask = 0xFF >> rawByteLsbIndex;
                var bitsToDiscardMask = 0xFF << (8 - rawByteMsbIndex);
                _masks.Add((byte) (bitsToKeepMask & bitsToDiscardMask));
                unassignedIntegerBits -= (byte) (rawByteMsbIndex - rawByteLsbIndex);
                mostSignificantBitIndex = 0;
                rawByteIndex++;
            }
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue ?? minValue;
        }

        /// <summary>
        /// Built from _bitRanges on first use, then cached.
        /// </summary>
        private AddressRangeCollection ConsolidatedBitRanges =>
          _consolidatedBitRanges ?? (_consolidatedBitRanges = new AddressRangeCollection(_bitRanges));

        public override uint MinValue { get; }
        public override uint MaxValue { get; }
        public override uint DefaultValue { get; }

        public override int ElementCount => 1;

        public override IEnumerable<AddressRange> GetAddressRanges()
        {
            return ConsolidatedBitRanges;
        }

        public override uint DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            outOfRange = outOfRange ?? DiscardOutOfRangeEvent;
            uint result = 0;
            var bitBytes = memory.Read(ConsolidatedBitRanges);
            // Byte i of the read pairs with mask i and shift i; in the example, bytes 0xAB and
            // 0xC0 give (0x0B << 2) + (0xC0 >> 6) = 47.
            for (var i = 0; i < _masks.Count; i++)
            {
                if (_leftShifts[i] > 0)
                {
                    result += ((uint) bitBytes[i] & (uint) _masks[i]) << _leftShifts[i];
                }
                else
                {
                    var tmp = (bitBytes[i] & _masks[i]);
                    result += tmp.ToMobileCompliantUInt() >> Math.Abs(_leftShifts[i]);
                }
            }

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

        public override IBufferSegment[] EncodeValue(uint value, OutOfRangeCallback outOfRange)
        {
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

            // ToArray runs the lazy Select now, so an exception from building any segment is
            // thrown here.
            var exceptionProneResult = _bitRanges
              .Select((range, i) => CreateBufferSegment(range, i, value));
            return exceptionProneResult.ToArray();
        }

        public override uint QuantizeValue(uint value, OutOfRangeCallback outOfRangeCallback)
        {
            // Round-trips through the encoded bytes, which drops bits above the field width: in
            // the example, 100 encodes to 0x19 and 0x00 and decodes to 36.
            var encodedValue = EncodeValue(value, outOfRangeCallback);
            IRandomAccessBuffer buffer = new ArrayBackedRandomAccessBuffer(encodedValue);
            return DecodeValue(buffer, outOfRangeCallback);
        }

        private IBufferSegment CreateBufferSegment(AddressRange range, int index, uint value)
        {
            // The byte cast keeps the low eight bits; in the example, 45 gives 45 >> 2 = 0x0B and
            // (byte)(45 << 6) = 0x40.
            return new BufferSegment(range, new[] { (byte) (_leftShifts[index] > 0 ? value >> _leftShifts[index] : value << Math.Abs(_leftShifts[index])) }, false);
        }

        public override int ByteOffset => _byteOffset;

        public override int ByteSize => _masks.Count;

        public override int WordByteSize => 1;

        public override uint Cast(object obj) => Convert.ToUInt32(obj, System.Globalization.CultureInfo.InvariantCulture);

        private readonly int _byteOffset;
        private readonly List<int> _leftShifts = new List<int>();
        private readonly List<byte> _masks = new List<byte>();
        private readonly List<AddressRange> _bitRanges = new List<AddressRange>();
        private AddressRangeCollection _consolidatedBitRanges;
    }
}
