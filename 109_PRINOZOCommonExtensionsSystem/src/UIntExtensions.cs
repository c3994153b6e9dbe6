using System;

namespace PRINOZO.Common.Extensions.System
{
    public static class UIntExtensions
    {
        /// <summary>
        /// The low wordSize bytes of the value, most significant first; e.g. 0x01020304 with word
        /// size 3 gives 02 03 04.
        /// </summary>
        public static byte[] ToBigEndianBytes(this uint value, int wordSize = 4)
        {
            var bytes = new byte[wordSize];
            for (int i = wordSize - 1; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }

            return bytes;
        }

        /// <summary>
        /// The low wordSize bytes of the value, least significant first; e.g. 0x01020304 with word
        /// size 4 gives 04 03 02 01.
        /// </summary>
        public static byte[] ToLittleEndianBytes(this uint value, int wordSize = 4)
        {
            var bytes = value.ToBigEndianBytes(wordSize);
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// The low three bytes, most significant first.
        /// </summary>
        public static byte[] To24BitBigEndianInt(this uint n)
        {
            return n.ToBigEndianBytes(3);
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is less than <paramref name="lowerBound"/>, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static uint ThrowIfLessThan(this uint value, string parameterName, uint lowerBound)
        {
            if (value < lowerBound)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be less than {lowerBound}."));
            }

            return value;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is greater than <paramref name="upperBound"/>, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static uint ThrowIfGreaterThan(this uint value, string parameterName, uint upperBound)
        {
            if (value > upperBound)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be greater than {upperBound}."));
            }

            return value;
        }
    }
}
