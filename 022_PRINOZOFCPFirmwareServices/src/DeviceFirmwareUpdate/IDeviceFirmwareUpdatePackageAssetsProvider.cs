/*
 * Asynchronously lists the update packages on hand; by default only encrypted builds are returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdatePackageAssetsProvider
    {
        Task<IReadOnlyCollection<IDeviceFirmwareUpdatePackage>> GetAvailableFirmwarePackageAssetsAsync(bool onlyReturnEncryptedBuilds = true);
    }
}
