using System.Collections.Generic;
using Force.Crc32;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// Joins checksums of data that was checksummed in separate pieces. A CRC-32 continued from a register value c over
    /// n bytes is Shift(c, n) xor the CRC of the same bytes from zero, so the checksum of A followed by B is
    /// Shift(crc(A) xor initial, |B|) xor crc(B), both taken from the same initial value.
    /// </summary>
    public partial class Crc32ChecksumTracker
    {
        public int PrependDataAndUpdateChecksum(IReadOnlyList<byte> data)
        {
            var prefix = new Crc32ChecksumTracker();
            prefix.AppendDataAndUpdateChecksum(data, 0, data.Count);
            CurrentChecksum = Combine(prefix.CurrentChecksum, CurrentChecksum, ChecksummedDataLength);
            ChecksummedDataLength += data.Count;
            return CurrentChecksum;
        }

        public int ConcatenateChecksums(int otherChecksum, int otherDataLength)
        {
            CurrentChecksum = Combine(CurrentChecksum, otherChecksum, otherDataLength);
            ChecksummedDataLength += otherDataLength;
            return CurrentChecksum;
        }

        private static int Combine(int firstChecksum, int secondChecksum, int secondLength)
        {
            var zeros = new byte[secondLength];
            var shifted = Crc32Algorithm.Append((uint)firstChecksum ^ unchecked((uint)DefaultChecksumInitialValue), zeros) ^ Crc32Algorithm.Append(0, zeros);
            return (int)(shifted ^ (uint)secondChecksum);
        }
    }
}
