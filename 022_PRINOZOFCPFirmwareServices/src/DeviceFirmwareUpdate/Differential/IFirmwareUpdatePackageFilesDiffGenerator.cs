using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// This interface is responsible for iterating through and collecting differential images of a target firmware package
    /// </summary>
    public interface IFirmwareUpdatePackageFilesDiffGenerator
    {
        /// <summary>
        /// Generate a collection of differential images relating to the targetFW
        /// </summary>
        IReadOnlyCollection<DiffResultData> GetAvailableDifferenceBitstreamsBetweenFirmwareReleases(string pathToFiveDigitFirmwareFolderTarget, string pathToFiveDigitFirmwareFolderSource, FirmwareEncryptionType? encryptionTypeToDiff = null);
    }
}
