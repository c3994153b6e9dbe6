/*
 * Compresses the content of one nonvolatile memory asset and returns the compressed bytes as a
 * list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public interface INonvolatileMemoryBlockCompressionAlgorithm
    {
        IReadOnlyList<byte> CompressNonvolatileMemoryDataAsset(IReadOnlyCollection<byte> applicationPackageNonvolatileMemoryDataAssetContent);
    }
}
