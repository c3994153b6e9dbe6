// Stand-in for the xxHash library the programmer core hashes UUID lists with (not served by the
// registry here): the 32-bit xxHash of a byte array, as the algorithm's specification defines it.
using System;
using System.Buffers.Binary;
using System.Numerics;

namespace Standart.Hash.xxHash
{
    public static class xxHash32
    {
        private const uint Prime1 = 2654435761U;
        private const uint Prime2 = 2246822519U;
        private const uint Prime3 = 3266489917U;
        private const uint Prime4 = 668265263U;
        private const uint Prime5 = 374761393U;

        /// <summary>The xxHash32 of the first length bytes of data.</summary>
        public static uint ComputeHash(byte[] data, int length, uint seed = 0)
        {
            var input = new ReadOnlySpan<byte>(data, 0, length);
            int offset = 0;
            uint hash;
            if (length >= 16)
            {
                uint v1 = seed + Prime1 + Prime2, v2 = seed + Prime2, v3 = seed, v4 = seed - Prime1;
                for (; offset <= length - 16; offset += 16)
                {
                    v1 = Round(v1, BinaryPrimitives.ReadUInt32LittleEndian(input.Slice(offset)));
                    v2 = Round(v2, BinaryPrimitives.ReadUInt32LittleEndian(input.Slice(offset + 4)));
                    v3 = Round(v3, BinaryPrimitives.ReadUInt32LittleEndian(input.Slice(offset + 8)));
                    v4 = Round(v4, BinaryPrimitives.ReadUInt32LittleEndian(input.Slice(offset + 12)));
                }

                hash = BitOperations.RotateLeft(v1, 1) + BitOperations.RotateLeft(v2, 7) + BitOperations.RotateLeft(v3, 12) + BitOperations.RotateLeft(v4, 18);
            }
            else
            {
                hash = seed + Prime5;
            }

            hash += (uint)length;
            for (; offset <= length - 4; offset += 4)
            {
                hash = BitOperations.RotateLeft(hash + BinaryPrimitives.ReadUInt32LittleEndian(input.Slice(offset)) * Prime3, 17) * Prime4;
            }

            for (; offset < length; offset++)
            {
                hash = BitOperations.RotateLeft(hash + input[offset] * Prime5, 11) * Prime1;
            }

            hash ^= hash >> 15;
            hash *= Prime2;
            hash ^= hash >> 13;
            hash *= Prime3;
            hash ^= hash >> 16;
            return hash;
        }

        private static uint Round(uint accumulator, uint lane) => BitOperations.RotateLeft(accumulator + lane * Prime2, 13) * Prime1;
    }
}
