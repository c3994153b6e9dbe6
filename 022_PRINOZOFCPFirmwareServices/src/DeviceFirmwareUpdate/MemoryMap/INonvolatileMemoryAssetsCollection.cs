/*
 * A read-only, equatable collection of nonvolatile data block assets for one memory type, which
 * also exposes them through NonVolatileMemoryFilePathsByOffset.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    public interface INonvolatileMemoryAssetsCollection : IEquatable<INonvolatileMemoryAssetsCollection>, IReadOnlyCollection<INonvolatileMemoryDataBlockAsset>
    {
        MemoryIdentifier MemoryType { get; }
        IReadOnlyCollection<INonvolatileMemoryDataBlockAsset> NonVolatileMemoryFilePathsByOffset { get; }
    }
}
