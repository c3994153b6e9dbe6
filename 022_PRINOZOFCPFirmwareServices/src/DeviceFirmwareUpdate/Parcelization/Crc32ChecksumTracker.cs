/*
 * Keeps a running CRC-32 over byte blocks passed in across calls, continuing each time from the
 * previous result with the Force.Crc32 Append routine, and counts the bytes that went in;
 * ResetChecksum returns both to their starting values.
 */
using Force.Crc32;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public partial class Crc32ChecksumTracker : ICrc32ChecksumTracker
    {
        /// <summary>
        /// As a uint this is 0xFFFFFFFF, the value that every new or reset checksum starts from.
        /// </summary>
        public const int DefaultChecksumInitialValue = -1;

        public int CurrentChecksum { get; private set; } = DefaultChecksumInitialValue;

        public int ChecksummedDataLength { get; private set; }

        public int AppendDataAndUpdateChecksum(
            IReadOnlyCollection<byte> data)
        {
            var currentChecksum = (uint)CurrentChecksum;
            CurrentChecksum = (int)Crc32Algorithm.Append(
                currentChecksum,
                data.ToArray(
                    data.Count));

            ChecksummedDataLength += data.Count;

            return CurrentChecksum;
        }

        public int AppendDataAndUpdateChecksum(
            IReadOnlyList<byte> data,
            int offset,
            int length)
        {
            var currentChecksum = (uint)CurrentChecksum;
            // The whole list is turned into an array, but only length bytes starting at offset go
            // into the checksum and the byte count.
            CurrentChecksum = (int)Crc32Algorithm.Append(
                currentChecksum,
                data.ToArray(
                    data.Count),
                offset,
                length);

            ChecksummedDataLength += length;

            return CurrentChecksum;
        }

        public void ResetChecksum()
        {
            CurrentChecksum = DefaultChecksumInitialValue;
            ChecksummedDataLength = 0;
        }
    }
}
