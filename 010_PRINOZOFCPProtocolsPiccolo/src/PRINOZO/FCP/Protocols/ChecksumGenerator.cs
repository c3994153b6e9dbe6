using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Provides checksum generating behavior.
    /// This algorithm is described in the Piccolo Protocol Command Reference.
    /// </summary>
    public class ChecksumGenerator : IChecksumGenerator
    {
        /// <summary>
        /// Look up table for CRC data.
        /// This variable is intialized lazily.
        /// </summary>
        private static readonly ushort[] crc_tabccitt = new ushort[256];

        /// <summary>
        /// Whether the LUT has been initialized or not.
        /// </summary>
        private static bool crc_tabccitt_init;

        /// <summary>
        /// The magic number for Piccolo checksum calculation.
        /// </summary>
        private const ushort P_CCITT = 4129;

        /// <summary>
        /// Backing variable for lazy loading of common instance.
        /// </summary>
        private static ChecksumGenerator _common;

        /// <summary>
        /// Provides a common instance to standardize Piccolo checksum calculations.
        /// </summary>
        public static IChecksumGenerator Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Generates a checksum for some data.
        /// </summary>
        /// <param name="data">The data for which to generate a checksum.</param>
        /// <returns>A checksum.</returns>
        public int GenerateChecksum(IEnumerable<byte> data)
        {
            // 0xFFFF is the initial register value; Combine relies on every plain checksum using
            // this same seed.
            return ComputeChecksum(data, 0xFFFF);
        }

        /// <summary>
        /// Combined two checksums.
        /// </summary>
        /// <param name="checksumA">Checksum computed from first n elements.</param>
        /// <param name="checksumB">Checksum computed from remaining elements.</param>
        /// <param name="byteCountB">The number of 0 byte elements in checksum B's dataset.</param>
        /// <returns>The checksum for all n elements.</returns>
        public int Combine(int checksumA, int checksumB, int byteCountB)
        {
            /*
             * The CRC is linear, so the checksum of A followed by B equals:
             * 
             * CBA(repeat(0, byteCountB), seed: checksumA) ^ checksumB ^ CBA(repeat(0, byteCountB))
             * 
             * The first term advances checksum A over the length of segment B, and the
             * last term removes the contribution of the default seed from checksum B.
             */

            var zeroBytes = Enumerable.Repeat((byte)0, byteCountB).ToArray();

            // Advance checksum A over the length of segment B.
            int extendedChecksumA = ComputeChecksum(zeroBytes, Convert.ToUInt16(checksumA));

            // Compute the simple checksum for B.
            int simpleChecksumB = ComputeChecksum(zeroBytes);

            // Example: with checksumA over "ab" and checksumB over "cd", the result equals
            // GenerateChecksum("abcd"). The two zero-run terms share a length, so the seed's
            // contribution cancels out by XOR.
            return extendedChecksumA ^ checksumB ^ simpleChecksumB;
        }

        private static int ComputeChecksum(IEnumerable<byte> data, ushort seed = 0xFFFF)
        {
            // Each byte folds into the running 16-bit value in order, so byte order matters; an
            // empty sequence returns the seed unchanged.
            return data.Aggregate(seed, update_crc_ccitt);
        }

        private static ushort update_crc_ccitt(ushort crc, byte c)
        {
            ushort tmp, short_c;
            short_c = (ushort)(0x00FF & c);

            // Lazy table build is not locked; concurrent first calls may both fill the table,
            // which writes identical values, but a caller could see the flag as true before
            // another thread's writes are visible.
            if (!crc_tabccitt_init) init_crcccitt_tab();

            // The high byte of the register, XORed with the input byte, selects the table entry
            // (MSB-first CRC).
            tmp = (ushort)((crc >> 8) ^ short_c);
            // Shifting left by 8 drops the high byte; the cast keeps the register at 16 bits.
            crc = (ushort)((crc << 8) ^ crc_tabccitt[tmp]);

            return crc;
        }

        private static void init_crcccitt_tab()
        {
            // Each entry is the CRC of one byte value pushed through eight shift steps with
            // polynomial P_CCITT.
            for (int j = 0; j < 256; j++)
            {
                int i;
                ushort crc = 0;
                ushort c = (ushort)(j << 8);

                for (i = 0; i < 8; i++)
                {
                    if (((crc ^ c) & 0x8000) == 0x8000)
                    {
                        crc = (ushort)((crc << 1) ^ P_CCITT);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                    c = (ushort)(c << 1);
                }
                crc_tabccitt[j] = crc;
            }

            // Set only after all 256 entries are written, so single-threaded callers never read a
            // partly filled table.
            crc_tabccitt_init = true;
        }
    }
}
