/*
 * Creates an update agent for a chosen package, and through its base interface lists the packages
 * on hand. The maximum parcel lengths for the application and parameter script packages both
 * default to TwoFiftySix. All file migration candidates are included by default, and the extra
 * configuration is optional.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Dfu = PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using FirmwareConfigurationVersion = PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdateAgentFactory :
        IDeviceFirmwareUpdatePackageAssetsProvider
    {
        Task<IDeviceFirmwareUpdateAgent>
            CreateDeviceFirmwareUpdateAgentForPackageAsync(
                IDeviceFirmwareUpdatePackage updatePackage,
                Dfu.ParcelDataByteLength applicationPackageMaxParcelLength = Dfu.ParcelDataByteLength.TwoFiftySix,
                Dfu.ParcelDataByteLength parameterScriptPackageMaxParcelLength = Dfu.ParcelDataByteLength.TwoFiftySix,
                Compatibility.PreservableFileCandidates fileMigrationCandidates = Compatibility.PreservableFileCandidates.All,
                DeviceFirmwareUpdateConfiguration optionalConfiguration = null);
    }
}
