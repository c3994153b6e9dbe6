/*
 * Asynchronously builds the nonvolatile memory map of an update package, grouping assets by target
 * memory id for a given package format version and parameter set style.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    public interface INonvolatileMemoryMapFactory
    {
        Task<IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection>> CreateNonvolatileMemoryMapAsync(IDeviceFirmwareUpdatePackage deviceFirmwareUpdatePackage,
                IHasPackageFormatVersion packageFormatVersion, string parameterSetStyle);
    }
}
