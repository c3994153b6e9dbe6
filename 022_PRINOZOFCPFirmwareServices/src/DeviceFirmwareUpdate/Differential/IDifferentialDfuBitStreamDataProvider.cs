using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// This class provides differential DFU bit stream information for a target firmware update package.
    /// </summary>
    public interface IDifferentialDfuBitStreamDataProvider
    {
        /// <summary>
        /// This method gathers bit stream information to be utilized for package diff information.
        /// </summary>
        /// <returns>The collection of differential bit streams for firmware versions from the same device type.</returns>
        Task<IReadOnlyCollection<DifferentialDfuNvmBlock>> GetAvailableDifferentialDfuBitStreamsAsync(IDeviceFirmwareUpdatePackage targetUpdatePackage, IReadOnlyDictionary<MemoryTargetIdsV1, FirmwareServices.DeviceFirmwareUpdate.MemoryMap.INonvolatileMemoryAssetsCollection> targetUpdatePackageNvmData);
    }
}
