using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Assets;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.CandidateFileProviders;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.Images;
using PRINOZO.FCP.FirmwareServices.Sync;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdatePackageAssetsProvider
    {
        /// <summary>
        /// Encrypted builds only, by default. Pass false to include other build types.
        /// </summary>
        Task<IReadOnlyCollection<IDeviceFirmwareUpdatePackage>> GetAvailableFirmwarePackageAssetsAsync(bool onlyReturnEncryptedBuilds = true);
    }
}
