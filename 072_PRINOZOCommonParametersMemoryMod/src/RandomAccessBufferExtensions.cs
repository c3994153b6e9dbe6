using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public static class RandomAccessBufferExtensions
    {
        private static readonly int SizeOfUInt32 = BitConverter.GetBytes(UInt32.MaxValue).Length;

        public static UInt32 ReadWord(this IRandomAccessBuffer buffer, AddressRange range, int byteOffset = 0, int shift = 0, bool reverseEndianness = false)
        {
            return ReadWord(buffer, new[] { range }, byteOffset, shift, reverseEndianness);
        }

        /// <summary>
        /// Reads up to four bytes and shifts right by shift bits; more than four bytes would
        /// overflow the result array in Array.Copy.
        /// </summary>
        public static UInt32 ReadWord(this IRandomAccessBuffer buffer, IEnumerable<AddressRange> ranges, int byteOffset = 0, int shift = 0, bool reverseEndianness = false)
        {
            if (null == buffer) { throw new ArgumentNullException("buffer"); }
            if (null == ranges) { throw new ArgumentNullException("ranges"); }

            byte[] data = buffer.Read(ranges.Select(r => r.OffsetByBytes(byteOffset)));

            // If the data range is not little endian, then we need to reverse byte order to
            // turn it into little endian before we perform ToUInt32().
            if (reverseEndianness)
            {
                Array.Reverse(data);
            }

            // Next, make sure we add extra bytes that are not populated from the buffer if
            // the machine's architecture needs them.
            byte[] resultValue = new byte[SizeOfUInt32];
            // On big-endian hosts short data is right-aligned so missing high bytes are zero; e.g.
            // 2 bytes start at index 2.
            int readStartIndex = BitConverter.IsLittleEndian ? 0 : (SizeOfUInt32 - data.Length);
            Array.Copy(data, 0, resultValue, readStartIndex, data.Length);

            // Now we have a valid integer in the endianness that the machine wants.
            return BitConverter.ToUInt32(resultValue, 0) >> shift;
        }
    }
}
