namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// A collection of nonvolatile memory values where each value has a path to the corresponding host-based location that the value came from.
    /// </summary>
    public class NonvolatileMemoryAssetsCollection : INonvolatileMemoryAssetsCollection
    {
        /// <summary>
        /// The memory type this collection describes.
        /// </summary>
        public MemoryIdentifier MemoryType { get; }

        /// <summary>
        /// The collection. Items should be stored in ascending order of <see cref="INonvolatileMemoryDataBlockAsset.OffsetIntoAssetForFile"/>.
        /// </summary>
        public IReadOnlyCollection<INonvolatileMemoryDataBlockAsset> NonVolatileMemoryFilePathsByOffset { get; }

        /// <summary>
        /// Implementation of <see cref="IReadOnlyCollection{NonvolatileMemoryDataBlockAsset}.Count"/>
        /// </summary>
        public int Count => NonVolatileMemoryFilePathsByOffset.Count;

        /// <summary>
        /// Explicit construction.
        /// </summary>
        public NonvolatileMemoryAssetsCollection(MemoryIdentifier memoryType, IReadOnlyCollection<INonvolatileMemoryDataBlockAsset> nonVolatileMemoryFilePathsByOffset)
        {
            MemoryType = memoryType.ThrowIfNull(nameof(memoryType));
            NonVolatileMemoryFilePathsByOffset = nonVolatileMemoryFilePathsByOffset.ThrowIfNull(nameof(nonVolatileMemoryFilePathsByOffset));
        }

        /// <summary>
        /// See <see cref="IEquatable{INonvolatileMemoryAssetsCollection}.Equals(INonvolatileMemoryAssetsCollection)"/>
        /// </summary>
        public bool Equals(INonvolatileMemoryAssetsCollection other)
        {
            if (other == null) { return false; }

            // Memory names are compared ignoring case; the assets must match in the same order.
            if (MemoryType.Name.Equals(other.MemoryType.Name, StringComparison.OrdinalIgnoreCase)
                && NonVolatileMemoryFilePathsByOffset?.Count == other.NonVolatileMemoryFilePathsByOffset?.Count)
            {
                // Each element is compared with its default Equals, so the result depends on how
                // the asset type defines equality.
                return NonVolatileMemoryFilePathsByOffset.SequenceEqual(other.NonVolatileMemoryFilePathsByOffset);
            }

                return false;
        }

        public IEnumerator<INonvolatileMemoryDataBlockAsset> GetEnumerator()
            => NonVolatileMemoryFilePathsByOffset.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => NonVolatileMemoryFilePathsByOffset.GetEnumerator();
    }
}
