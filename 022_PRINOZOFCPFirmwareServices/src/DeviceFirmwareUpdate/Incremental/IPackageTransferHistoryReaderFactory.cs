/*
 * Builds a transfer history reader bound to the package's nonvolatile assets, which are keyed by
 * target memory id.
 */
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
    public interface IPackageTransferHistoryReaderFactory
    {
        IPackageTransferHistoryReader CreatePackageTransferHistoryReader(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> nonvolatileAssetsByTargetMemoryId);
    }
}
