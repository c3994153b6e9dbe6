using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// This class is responsible for turning the source and target image into a differential byte stream.
    /// </summary>
    public interface IDifferenceBitstreamFactory
    {
        /// <summary>
        /// This method will compare the incoming Source and Target file, read its contents and create a collection of bytes that represent the differences between them.
        /// </summary>
        /// <remarks>
        /// The algorithm starts at the beginning of each file.
        ///
        /// If the byte at the current position in each file are identical:
        ///     Start building a sequence of identical bytes as long as the bytes remain identical, and continue to concatenate bytes
        ///     until the how the end of the file is reached or until the identical bytes in both files are no longer identical.
        ///     Move to the next index in the file and repeat until reaching the minimum length for a DFU bit stream (128 bytes).
        ///
        /// If the byte at the current position in each file are not identical:
        ///     Start building a collection of bytes which differ between the source and target files.
        ///     Continue to concatenate bytes that are different until reaching the end of the file or
        ///     the identical bytes are back in sync. Move to the next index in the file and repeat up to the cutoff of 4 identical bytes.
        /// </remarks>
        /// <param name="sourceImageFileBytes">The source file byte array for comparison.</param>
        /// <param name="targetImageFileBytes">The target file byte array for comparison.</param>
        /// <returns>A collection of the bytes of sequential code that is the same in both the source and new fw, and the length of the sequential bytes in an ordered list.</returns>
        IdenticalFirmwareImageBytesAndLength FindFirmwareImageOverlappingRegions(IReadOnlyCollection<byte> sourceImageFileBytes, IReadOnlyCollection<byte> targetImageFileBytes);

        /// <summary>
        /// This method prepares the DFU bit stream for the firmware update insert and disconnect segments by placing entries into a dictionary with source[x] as `first` and target[y] as `second`
        /// </summary>
        /// <param name="sequentialBytesAndLength">Collection of sequential bytes</param>
        /// <param name="targetImageFileBytes">Target image firmware file bytes.</param>
        /// <returns>DFU bitstream.</returns>
        IReadOnlyList<byte> CreateDifferentialDfuBitstreamFromSequentialBytesAndTargetBytes(IdenticalFirmwareImageBytesAndLength sequentialBytesAndLength, IReadOnlyList<byte> targetImageFileBytes);
    }

}
