/*
 * Computes a checksum over a byte sequence, and combines two checksums given the second one's byte
 * count.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols {
    public interface IChecksumGenerator {
        int GenerateChecksum(IEnumerable<byte> data);
        int Combine(int checksumA, int checksumB, int byteCountB);
    }
}
