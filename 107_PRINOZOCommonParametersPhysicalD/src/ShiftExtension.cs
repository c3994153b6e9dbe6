using System;
using System.Linq;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    ///    Extensions to a uint that handle manipulation of a bit mask,
    /// </summary>
    public static class ShiftExtension
    {
        /// <summary>
        ///     Introspect a bit mask.
        /// </summary>
        /// <param name="mask">Type UInt, the bitmask that will be introspected.</param>
        /// <returns>Int, the number of places where the first nonzero bit is located</returns>
        public static int ShiftRequiredForMask(this uint mask)
        {
            // A zero mask has no set bit, so 0 is returned, the same as for a mask whose lowest
            // bit is set.
            if (mask == 0)
            {
                return 0;
            }
            else if (mask == 0x80000000)
            {
                // The top bit is handled directly because the loop's divisor would reach 2^32 and
                // wrap to zero, and the modulo would then divide by zero.
                return 31;
            }

            uint divisor = 0x00002;

            for (var i = 0; i < 32; i++)
            {
                // A remainder modulo 2^(i+1) means a bit at or below i is set; since lower bits
                // were already ruled out, bit i is the first set one. Example: 0x0C gives 2.
                if (mask % divisor != 0)
                {
                    return i;
                }
                else
                {
                    divisor <<= 1;
                }
            }

            return 0;
        }

        /// <summary>
        ///     Transform a number into a right-aligned bitmask with length of that number.
        /// </summary>
        /// <param name="bits">Type Byte, a number that will be the number of bits to be read for.</param>
        /// <returns>UInt, representing the bits necessary to read the value of that number's total value</returns>
        public static uint MaskForBits(this byte bits)
        {
            uint mask = 0;
            // A bit count above 32 only repeats shifts of 32 or more, which C# masks to the low
            // five bits, so the result stays all ones.
            for (var i = 0; i < bits; i++)
            {
                mask |= (uint)1 << i;
            }

            return mask;
        }

        /// <summary>
        ///     Reverses the direction of a bit mask
        /// </summary>
        /// <param name="mask">Type Uint, the bit mask representation to reverse</param>
        /// <param name="wordSizeInBytes">Size in byte, for example "DWORD" is 4 bytes, "WORD" is 2 bytes</param>
        /// <returns>UInt, the mask with the order of its lowest <paramref name="wordSizeInBytes"/> bytes reversed</returns>
        public static uint ReverseMask(this uint mask, int wordSizeInBytes = 4)
        {
            if (wordSizeInBytes < 1 || wordSizeInBytes > 4)
            {
                throw new ArgumentOutOfRangeException(nameof(wordSizeInBytes), wordSizeInBytes, $"Value should be in the range [1, 4]");
            }

            byte[] maskBytes = BitConverter.GetBytes(mask);

            // Example: 0x00AABBCC with size 2 takes bytes CC BB, reverses them to BB CC and pads
            // with zeros, giving 0x0000CCBB on a little-endian host.
            byte[] reverseMaskBytes = maskBytes.Take(wordSizeInBytes).Reverse().Concat(Enumerable.Repeat((byte)0, 4 - wordSizeInBytes)).ToArray();

            return BitConverter.ToUInt32(reverseMaskBytes, 0);
        }
    }
}
