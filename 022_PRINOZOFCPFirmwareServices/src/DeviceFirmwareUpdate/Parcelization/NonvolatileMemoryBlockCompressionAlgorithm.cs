using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// Performs application package NVM data format conversion for DFU when needed.
    /// </summary>
    public class NonvolatileMemoryBlockCompressionAlgorithm : INonvolatileMemoryBlockCompressionAlgorithm
    {
        /// <summary>
        /// Lazy creation of the shared instance, which holds no state between calls.
        /// </summary>
        private static readonly Lazy<NonvolatileMemoryBlockCompressionAlgorithm> _common = new Lazy<NonvolatileMemoryBlockCompressionAlgorithm>();

        /// <summary>
        /// Returns common instance of <see cref="NonvolatileMemoryBlockCompressionAlgorithm"/>
        /// </summary>
        public static NonvolatileMemoryBlockCompressionAlgorithm Common => _common.Value;

        /// <summary>
        /// Gets the escape byte used to denote controls sequences within the encoded data.
        ///</summary>
        /// <remarks>
        /// Must be 0xEB to be data package format compatible
        /// </remarks>
        private const byte EscapeByte = 0xEB;

        /// <summary>
        /// Gets the maximum number of bytes within a run of common bytes which can be carried within a single encoded repetition command.
        /// </summary>
        /// <remarks>
        /// Based on encoding control sequence format.
        /// Must be 0x100 to be data package format compatible
        /// </remarks>
        private const int MaximumRunCount = 0x100;

        /// <summary>
        /// Gets the minimum number of repeated bytes to force controls sequence encoding during <see cref="CompressNonvolatileMemoryDataAsset"/>
        /// </summary>
        /// <remarks>
        /// Encoding a run count of 1, 2 or 3 equal bytes takes more or as much space as writing the bytes directly. \n
        /// Must be 0x4 to be data package format compatible
        /// </remarks>
        private const int MinimumRunCount = 0x04;

        /// <inheritdoc />
        public IReadOnlyList<byte> CompressNonvolatileMemoryDataAsset(IReadOnlyCollection<byte> applicationPackageNonvolatileMemoryDataAssetContent)
        {
            applicationPackageNonvolatileMemoryDataAssetContent.ThrowIfNull(nameof(applicationPackageNonvolatileMemoryDataAssetContent));

            // The capacity is only an initial size hint; the list grows as needed.
            var encodedResult = new List<byte>(applicationPackageNonvolatileMemoryDataAssetContent.Count / 2);
            
            IReadOnlyList<byte> inputBytes = applicationPackageNonvolatileMemoryDataAssetContent.AsReadOnlyList();

            // The index only advances inside the loop body: by a whole run when a run is encoded,
            // otherwise by one byte.
            for (int unencodedByteSourceIndex = 0; unencodedByteSourceIndex < applicationPackageNonvolatileMemoryDataAssetContent.Count;)
            {
                var currentUnprocessedByteValue = inputBytes[unencodedByteSourceIndex];
                // A run always includes the current byte, so the smallest count is 1.
                var runCount = 1;

                // Counts how many bytes equal to the current one follow it, stopping at the end of
                // input or at MaximumRunCount. For example, 300 equal bytes become a run of 256
                // and then a run of 44.
                for (; unencodedByteSourceIndex + runCount < applicationPackageNonvolatileMemoryDataAssetContent.Count; runCount++)
                {
                    if (runCount >= MaximumRunCount || inputBytes[unencodedByteSourceIndex + runCount] != currentUnprocessedByteValue)
                    {
                        break;
                    }
                }

                // A run is stored as escape, count - 1, value. For example, five 0x00 bytes become
                // EB 04 00. Because count - 1 is at least 3 here, it never clashes with the 0x00
                // literal marker or the 0x01 end marker. The maximum run of 0x100 encodes as 0xFF.
                if (runCount >= MinimumRunCount)
                {
                    encodedResult.AddRange(new byte[] { EscapeByte, (byte)(runCount - 1), currentUnprocessedByteValue });

                    unencodedByteSourceIndex += runCount;
                }
                else
                {
                    // An escape byte in the data is written as EB 00 so the decoder reads it as
                    // data, not as a control sequence. A short run of 0xEB bytes is emitted as one
                    // EB 00 pair per byte.
                    if (currentUnprocessedByteValue == EscapeByte)
                    {
                        encodedResult.AddRange(new byte[] { EscapeByte, 0x00 });
                    }
                    else
                    {
                        encodedResult.Add(currentUnprocessedByteValue);
                    }

                    unencodedByteSourceIndex++;
                }
            }

            // EB 01 marks the end of the encoded data and is always appended, so empty input
            // encodes to just EB 01.
            encodedResult.AddRange(new byte[] { EscapeByte, 0x01 });

            return encodedResult;
        }
    }
}
