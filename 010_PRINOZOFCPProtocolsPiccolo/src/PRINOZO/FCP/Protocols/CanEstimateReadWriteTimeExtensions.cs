using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Provides basic features for read/write time estimation.
    /// </summary>
    public static class CanEstimateReadWriteTimeExtensions
    {
        /// <summary>
        /// Returns a 'sliced version' of the estimation, which is computed by
        /// splitting the range up when it crosses segment boundaries and computing
        /// the command execution time overhead estimations separately then summing
        /// the estimations.
        /// </summary>
        /// <param name="command">Contains command overhead esitmation parameters.</param>
        /// <param name="targetMemory">Indicates a target memory.</param>
        /// <param name="addressRange">Indicates a User Code address range.</param>
        /// <param name="segmentSizeInBytes">Indicates the segmentation size.</param>
        /// <returns>An estimation in milliseconds.</returns>
        /// <exception cref="System.ArgumentNullException">Cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">When any value is less than 1.</exception>
        public static double GetSegmentedEstimatedCommandExecutionOverhead(this ICanEstimateCommandExecutionOverhead command,
            MemoryIdentifier targetMemory, AddressRange addressRange, int segmentSizeInBytes)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (addressRange == null) throw new ArgumentNullException(nameof(addressRange));
            if (segmentSizeInBytes < 1) throw new ArgumentOutOfRangeException(nameof(segmentSizeInBytes), segmentSizeInBytes, "Segment size must be at least 1.");

            // Splits off at most one segment-sized head; the tail, if any, is handled by
            // recursion, so depth grows with range length divided by segment size.
            var splitByteRange = addressRange.SplitAt(addressRange.ByteIndex + segmentSizeInBytes)
                .ToList();
            // Example: a 100-byte range with segment size 40 gives estimates for 40, 40 and 20
            // bytes, summed.
            var estimation = GetEstimatedCommandExecutionOverhead(command, targetMemory, splitByteRange.First());
            // A single item means the range fit in one segment, which ends the recursion.
            if (splitByteRange.Count == 2)
            {
                estimation += GetSegmentedEstimatedCommandExecutionOverhead(command, targetMemory, splitByteRange.Last(), segmentSizeInBytes);
            }

            return estimation;
        }

        /// <summary>
        /// Returns a 'block aware version' of the estimation, which is computed by
        /// splitting the range up when it crosses block boundaries and computing
        /// the command execution time overhead estimations separately then summing
        /// the estimations.
        /// </summary>
        /// <example>
        /// The following block information will be interpreted such that an estimation is performed
        /// on every block available in memory.
        ///     
        /// new byte[] { 253, 2, 255, 255, 0, 0, 0, 0, 254, 0, 255, 15, 0, 0, 0, 0 }.DecodeAsBlockInformation();
        /// </example>
        /// <param name="command">Contains command overhead esitmation parameters.</param>
        /// <param name="targetMemory">Indicates a target memory.</param>
        /// <param name="addressRange">Indicates a User Code address range.</param>
        /// <param name="boundaryOffsetInBytes">Indicates the expected byte offset of the first boundary.</param>
        /// <returns>An estimation in milliseconds.</returns>
        /// <exception cref="System.ArgumentNullException">Cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">When any value is less than 0.</exception>
        public static double GetBoundaryAwareEstimatedCommandExecutionOverhead(this ICanEstimateCommandExecutionOverhead command,
            MemoryIdentifier targetMemory, AddressRange addressRange, int boundaryOffsetInBytes)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (addressRange == null) throw new ArgumentNullException(nameof(addressRange));
            if (boundaryOffsetInBytes < 0) throw new ArgumentOutOfRangeException(nameof(boundaryOffsetInBytes), boundaryOffsetInBytes, "Boundary offset must be at least 0.");

            // Unlike the segmented variant, this splits only once, at the given offset, so at most
            // two estimates are summed.
            return addressRange.SplitAt(boundaryOffsetInBytes)
                .ToList()
                .Select(r => GetEstimatedCommandExecutionOverhead(command, targetMemory, r))
                .Sum();
        }

        /// <summary>
        /// Computes the estimated overhead caused by executing Read or Write user code commands for a given
        /// <see cref="AddressRange"/> on a target memory.
        /// </summary>
        /// <param name="command">Contains command overhead esitmation parameters.</param>
        /// <param name="targetMemory">Indicates a target memory.</param>
        /// <param name="addressRange">Indicates a User Code address range.</param>
        /// <returns>An estimation in milliseconds.</returns>
        /// <exception cref="System.ArgumentNullException">Cannot be null.</exception>
        public static double GetEstimatedCommandExecutionOverhead(this ICanEstimateCommandExecutionOverhead command,
            MemoryIdentifier targetMemory, AddressRange addressRange)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (addressRange == null) throw new ArgumentNullException(nameof(addressRange));

            // A single range is wrapped into a one-element collection so all overloads share one
            // estimation path.
            return GetEstimatedCommandExecutionOverhead(command, targetMemory, new[] { addressRange });
        }

        /// <summary>
        /// Computes the estimated overhead caused by executing Read or Write user code commands for a collection
        /// of <see cref="AddressRange"/> objects on a target memory.
        /// </summary>
        /// <param name="command">Contains command overhead esitmation parameters.</param>
        /// <param name="targetMemory">Indicates a target memory.</param>
        /// <param name="addressRanges">Indicates a collection of User Code address ranges.</param>
        /// <returns>An estimation in milliseconds.</returns>
        /// <exception cref="System.ArgumentNullException">Cannot be null.</exception>
        public static double GetEstimatedCommandExecutionOverhead(this ICanEstimateCommandExecutionOverhead command,
            MemoryIdentifier targetMemory, IEnumerable<AddressRange> addressRanges)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            // A null sequence is not checked here; its handling is left to the
            // AddressRangeCollection constructor.
            return command.GetEstimatedCommandExecutionOverhead(targetMemory, new AddressRangeCollection(addressRanges));
        }
    }
}
