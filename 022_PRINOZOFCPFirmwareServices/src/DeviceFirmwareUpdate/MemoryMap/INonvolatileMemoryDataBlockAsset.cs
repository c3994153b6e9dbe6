/*
 * Describes one nonvolatile data block: where it goes (address and memory id), its bytes, length
 * and checksum, and its optional incremental and paging details; instances compare by equality.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    /// <summary>
    /// Contains all asset specific information for nonvolatile memory data encoded in parcels.
    /// </summary>
    public interface INonvolatileMemoryDataBlockAsset : IEquatable<INonvolatileMemoryDataBlockAsset>
    {
        uint TargetAddress { get; }
        MemoryTargetIdsV1 TargetMemoryId { get; }
        int LengthInBytes { get; }
        string AssetPath { get; }
        IReadOnlyList<byte> NonvolatileDataBytes { get; }
        int NonvolatileDataChecksum { get; }
        bool CompressDataPayloadIfSupported { get; }
        /// <summary>
        /// Nullable, as is IncrementalDfuChecksum, so a block may carry no incremental DFU identity
        /// at all.
        /// </summary>
        int? IncrementalDfuAssetIdentifier { get; }
        int? IncrementalDfuChecksum { get; }
        PagedMemoryAttributes PagedMemoryAttributes { get; }
    }
}
