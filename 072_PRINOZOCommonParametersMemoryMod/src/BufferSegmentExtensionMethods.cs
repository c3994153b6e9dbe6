/*
 * Bit-clearing helpers for the segment and bitmask code, where bit i of a byte holds bits whose
 * index leaves remainder i modulo 8.
 */
using System;
using System.Globalization;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public static class BufferSegmentExtensionMethods
    {
        /// <summary>
        /// Uses only each bit index modulo 8, so an absolute range can be applied to its own byte
        /// directly; for example, bits 10 to 12 clear bits 2 to 4. A null range leaves the byte
        /// unchanged.
        /// </summary>
        public static byte ClearBits(this byte data, AddressRange bitsToClear)
        {
            if (bitsToClear != null)
            {
                for (int bitIndex = bitsToClear.BitIndex; bitIndex < bitsToClear.EndBit; bitIndex++)
                {
                    data = data.ClearBit(bitIndex);
                }
            }

            return data;
        }

        /// <summary>
        /// Bit indexes count from the start of the array, so bit n lives in data[n/8].
        /// </summary>
        public static void ClearBits(this byte[] data, AddressRange bitsToClear)
        {
            if (bitsToClear != null)
            {
                for (int bitIndex = bitsToClear.BitIndex; bitIndex < bitsToClear.EndBit; bitIndex++)
                {
                    int byteIndex = bitIndex / 8;
                    data[byteIndex] = data[byteIndex].ClearBit(bitIndex);
                }
            }
        }

        public static byte ClearBit(this byte data, int bitIndex)
        {
            byte mask = (byte)~(1 << (bitIndex%8));

            return (byte) (data & mask);
        }

        /// <summary>
        /// ANDs the first byte with the range's leading mask and the last byte with its trailing
        /// mask. For a one-byte array both masks apply to the same byte.
        /// </summary>
        public static void ClearBitsOutsideOfRange(
            this byte[] bytes,
            AddressRange bitRange)
        {
            if (bytes.Length != bitRange.ByteCount)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bitRange),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Length mismatch: AddressRange is {0} bytes, but byte[] is {1} bytes.",
                        bitRange.ByteCount,
                        bytes.Length));
            }

            bytes[0] &= bitRange.LeadingByteMask();
            bytes[bytes.Length - 1] &= bitRange.TrailingByteMask();
        }
    }
}
