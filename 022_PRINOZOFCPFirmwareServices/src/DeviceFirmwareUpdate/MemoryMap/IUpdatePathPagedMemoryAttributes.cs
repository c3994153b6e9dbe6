/*
 * A factory takes a package's assets by memory id and returns a provider, which then gives
 * wear-leveled page attributes for a version and an incremental id.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    public interface IUpdatePathPagedMemoryAttributes
    {
        /// <summary>
        /// The flag tells whether the inputs came from the source device's image segment log file.
        /// </summary>
        PagedMemoryAttributes GetWearLeveledMemoryPageAttributes(Version version, uint incrementalId, bool areValuesFromSourceDeviceImageSegmentLogFile);
    }

    public interface IUpdatePathPagedMemoryAttributesFactory
    {
        IUpdatePathPagedMemoryAttributes GetPagedMemoryAttributes(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> updatePackageAssets);
    }
}
