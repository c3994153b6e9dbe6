/*
 * Unpacks a two-byte descriptor into sign, integer and fractional bit counts.
 */
using PRINOZO.Common.Extensions.System;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    public class LpiDefinitionBitCount
    {
        public byte FractionalBitCount;
        public byte IntegerBitCount;
        public byte SignBitCount;

        public LpiDefinitionBitCount(byte[] bitCounts)
        {
            FractionalBitCount = (byte)(bitCounts[1] & 0x3f);
            // Joins the low nibble of byte 0 with the top two bits of byte 1: bytes 0x12, 0x45
            // give (2 << 2) + 1 = 9, fractional 5, sign 1.
            IntegerBitCount = (byte)(((bitCounts[0] & 0x0f) << 2) + ((bitCounts[1] & 0xc0) >> 6));
            SignBitCount = (byte)((bitCounts[0] >> 4) & 0x1);
        }
    }
}
