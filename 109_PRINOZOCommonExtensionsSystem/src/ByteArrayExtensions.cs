using System;

namespace PRINOZO.Common.Extensions.System
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// A copy with the byte order reversed within each word, e.g. 01 02 03 04 with word size 2
        /// gives 02 01 04 03; the length must be a multiple of the word size.
        /// </summary>
        public static byte[] ReverseEndianness(this byte[] bytes, int wordSize)
        {
            if (wordSize <= 0 || bytes.Length % wordSize != 0)
            {
                throw new ArgumentException(FormattableString.Invariant($"{bytes.Length} bytes do not split into words of {wordSize} bytes."), nameof(wordSize));
            }

            var result = new byte[bytes.Length];
            for (int word = 0; word < bytes.Length; word += wordSize)
            {
                for (int i = 0; i < wordSize; i++)
                {
                    result[word + i] = bytes[word + wordSize - 1 - i];
                }
            }

            return result;
        }
    }
}
