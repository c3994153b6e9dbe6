/*
 * Computes the largest unsigned value that fits in a given number of bits, an all-ones mask, with
 * 64-bit and 32-bit results. The int overloads reject zero and negatives and then defer to the
 * uint overloads, which reject counts above the type's width.
 */
using System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    public static class BitUtils
    {
        public static ulong MaxUInt64ValueForBits(uint bitCount)
        {
            if (bitCount > sizeof(ulong) * 8)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount),
                                                      $"The bit count must be less than or equal to {sizeof(ulong) * 8}.");
            }

            // Full width is handled on its own because a ulong shift uses only the low six bits of
            // the count: 1 << 64 would give 1, and the result would be 0 instead of
            // ulong.MaxValue. Example: 5 bits gives (1 << 5) - 1 = 31.
            return bitCount != sizeof(ulong) * 8
                       ? (((ulong)1) << (int)bitCount) - 1
                       : ulong.MaxValue;
        }

        public static ulong MaxUInt64ValueForBits(int bitCount)
        {
            // Zero is refused here, although the uint overload accepts it and returns 0.
            if (bitCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount), "The bit count must be greater than 0.");
            }

            return MaxUInt64ValueForBits((uint)bitCount);
        }

        public static uint MaxUInt32ValueForBits(uint bitCount)
        {
            if (bitCount > sizeof(uint) * 8)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount), $"The bit count must be less than or equal to {sizeof(uint) * 8}.");
            }

            // Example: 12 bits gives 4095; 32 takes the uint.MaxValue branch, since 1U << 32 would
            // shift by 0.
            return bitCount != sizeof(uint) * 8
                       ? (1U << (int)bitCount) - 1
                       : uint.MaxValue;
        }

        public static uint MaxUInt32ValueForBits(int bitCount)
        {
            if (bitCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount), "The bit count must be greater than 0.");
            }

            return MaxUInt32ValueForBits((uint)bitCount);
        }
    }
}
