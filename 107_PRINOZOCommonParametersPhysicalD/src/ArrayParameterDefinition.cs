/*
 * Parameter definition for a byte array spanning one address range of sizeInWords times
 * bytesPerWord bytes, with at least one byte. Because SwapWords reverses the same word boundaries
 * each time and reversing twice restores the original order, a decoded value encodes back to the
 * same memory bytes. Values of the wrong length are reported through the out-of-range callback, or
 * DiscardOutOfRangeEvent when none is given, and are then zero-padded or truncated to ByteSize.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A whole memory block read and written as bytes. The value holds each word least significant
    /// byte first, so the bytes of a big-endian block's words are swapped on the way in and out.
    /// </summary>
    public class ArrayParameterDefinition : ParameterDefinition<byte[]>
    {
        private readonly AddressRange _range;
        private readonly Endianness _endianness;

        public ArrayParameterDefinition(int byteOffset, int sizeInWords, int bytesPerWord, Endianness endianness, bool isReadOnly = false)
            : base(isReadOnly)
        {
            // Math.Max keeps the range non-empty: sizeInWords 0 with bytesPerWord 2 still gives a
            // ByteCount of 1.
            _range = new AddressRange(byteOffset, Math.Max(1, sizeInWords * bytesPerWord));
            WordByteSize = bytesPerWord;
            _endianness = endianness;
        }

        public override int ByteOffset => _range.ByteIndex;

        public override int ByteSize => _range.ByteCount;

        public override int WordByteSize { get; }

        public override int ElementCount => 1;

        public override byte[] MinValue => Enumerable.Repeat(byte.MinValue, ByteSize).ToArray();

        public override byte[] MaxValue => Enumerable.Repeat(byte.MaxValue, ByteSize).ToArray();

        public override byte[] DefaultValue => new byte[ByteSize];

        public override System.Collections.Generic.IEnumerable<AddressRange> GetAddressRanges()
        {
            yield return _range;
        }

        public override byte[] DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) => SwapWords(memory.Read(_range));

        public override IBufferSegment[] EncodeValue(byte[] value, OutOfRangeCallback outOfRange)
        {
            if (IsReadOnly)
            {
                // A read-only definition returns no segments and reports nothing, whatever the
                // value.
                return new IBufferSegment[0];
            }

            // Example: with ByteSize 4, a 6-byte value is reported as 6 against limits 4 and 4 and
            // keeps its first 4 bytes, while a 2-byte value gets two zero bytes appended.
            if (value.Length != ByteSize)
            {
                (outOfRange ?? DiscardOutOfRangeEvent)(this, OutOfRangeOperation.Set, value.Length, ByteSize, ByteSize);
                // Array.Resize assigns a new array to the local parameter, so the caller's array
                // is left unchanged.
                Array.Resize(ref value, ByteSize);
            }

            return new IBufferSegment[] { new BufferSegment(_range, SwapWords(value), true) };
        }

        public override byte[] QuantizeValue(byte[] value, OutOfRangeCallback outOfRangeCallback)
        {
            // The value is cloned first so the result never aliases the caller's array; unlike
            // EncodeValue, this ignores IsReadOnly.
            var quantized = (byte[])value.Clone();
            if (quantized.Length != ByteSize)
            {
                (outOfRangeCallback ?? DiscardOutOfRangeEvent)(this, OutOfRangeOperation.Set, value.Length, ByteSize, ByteSize);
                Array.Resize(ref quantized, ByteSize);
            }

            return quantized;
        }

        /// <summary>
        /// A byte array is returned as it is; any other sequence has each element converted with
        /// Convert.ToByte, which throws for values outside 0 to 255, and a non-enumerable object
        /// fails the cast.
        /// </summary>
        public override byte[] Cast(object obj) => obj as byte[] ?? ((System.Collections.IEnumerable)obj).Cast<object>().Select(o => Convert.ToByte(o, CultureInfo.InvariantCulture)).ToArray();

        private byte[] SwapWords(byte[] bytes)
        {
            var result = (byte[])bytes.Clone();
            // Example: big-endian with WordByteSize 2 turns 01 02 03 04 into 02 01 04 03. A
            // trailing partial word, such as the single byte from the Math.Max minimum with 2-byte
            // words, is left as it is; little-endian or one-byte words are only cloned.
            if (_endianness == Endianness.BigEndian && WordByteSize > 1)
            {
                for (var i = 0; i + WordByteSize <= result.Length; i += WordByteSize)
                {
                    Array.Reverse(result, i, WordByteSize);
                }
            }

            return result;
        }
    }
}
