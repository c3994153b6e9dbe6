using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
// ReSharper disable InconsistentNaming

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    // The common definition of a non volatile firmware asset that has a specific memory map location.
    // It contains both the data which end users will be most concerned with (such as the data itself)
    // and the data that FCP primarily uses (the 32 bit address).
    public class NonvolatileMemoryDataAsset : INonvolatileMemoryDataBlockAsset
    {
        private const int DifferentialDfuAddressAlignmentTestMask = 0xFF;

        #region Exposed Properties
        public UInt32 TargetAddress { get; }
        public MemoryTargetIdsV1 TargetMemoryId { get; }


        /// <summary>
        /// Gets the number of bytes in <see cref="NonvolatileDataBytes" />.
        /// </summary>
        public Int32 LengthInBytes => NonvolatileDataBytes.Count;

        public String AssetPath { get; }

        public IReadOnlyList<Byte> NonvolatileDataBytes { get; }

        public Int32 NonvolatileDataChecksum { get; }

        public Boolean CompressDataPayloadIfSupported { get; }

        public Int32? IncrementalDfuAssetIdentifier { get; }

        public Int32? IncrementalDfuChecksum { get; }

        public PagedMemoryAttributes PagedMemoryAttributes { get; }
        #endregion

        public NonvolatileMemoryDataAsset(UInt32 targetAddress, MemoryTargetIdsV1 targetMemoryId, String assetPath, IReadOnlyList<Byte> nonvolatileDataBytes,
            Int32 nonvolatileDataChecksum, Boolean compressDataPayload = false, Int32? incrementalDfuIdentifier = null,
            Int32? incrementalDfuChecksum = null, PagedMemoryAttributes pagingAttributes = null)
        {
            TargetAddress = targetAddress;
            TargetMemoryId = targetMemoryId;
            // An empty or null path throws here, so every asset has a usable path for equality
            // checks and error messages.
            AssetPath = assetPath.ThrowIfNullOrEmpty(nameof(assetPath));
            NonvolatileDataBytes = nonvolatileDataBytes.ThrowIfNull(nameof(nonvolatileDataBytes));
            NonvolatileDataChecksum = nonvolatileDataChecksum;
            CompressDataPayloadIfSupported = compressDataPayload;
            
            // Incremental DFU logic
            if (incrementalDfuChecksum.HasValue != incrementalDfuIdentifier.HasValue)
            {
                throw new ArgumentOutOfRangeException(nameof(incrementalDfuChecksum), $"The incremental DFU ID and hash properties of {assetPath} " +
                                                                                      "were not both either null, or not null.");
            }

            IncrementalDfuAssetIdentifier = incrementalDfuIdentifier;
            IncrementalDfuChecksum = incrementalDfuChecksum;
            // Paging attributes are optional, and null means the block has no paged memory
            // settings.
            PagedMemoryAttributes = pagingAttributes;
        }

        public Boolean Equals(INonvolatileMemoryDataBlockAsset other)
        {
            if (other == null)
            {
                return false;
            }
            return (TargetAddress == other.TargetAddress &&
                   TargetMemoryId == other.TargetMemoryId &&
                   LengthInBytes == other.LengthInBytes &&
                   NonvolatileDataBytes.SequenceEqual(other.NonvolatileDataBytes) &&
                   NonvolatileDataChecksum == other.NonvolatileDataChecksum &&
                   IncrementalDfuAssetIdentifier == other.IncrementalDfuAssetIdentifier &&
                   IncrementalDfuChecksum == other.IncrementalDfuChecksum &&
                   CompressDataPayloadIfSupported == other.CompressDataPayloadIfSupported &&
                   (PagedMemoryAttributes == null) == (other.PagedMemoryAttributes == null) && //both either must be null or not null
                   (PagedMemoryAttributes?.Equals(other.PagedMemoryAttributes) ?? true) && // and if they are both not null, then they must equal
                   AssetPath.Equals(other.AssetPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True only when the low eight bits of the address are zero, i.e. the address is a
        /// multiple of 256. For example 0x00012300 passes, while 0x00012380 fails.
        /// </summary>
        public static Boolean GetIsAddressAlignedForDifferentialDfu(UInt32 address)
        {
            return (address & DifferentialDfuAddressAlignmentTestMask) == 0;
        }
    }
}
