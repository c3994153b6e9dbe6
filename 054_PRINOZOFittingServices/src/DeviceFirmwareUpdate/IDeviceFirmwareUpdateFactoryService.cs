using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdateFactoryService : IDeviceFirmwareUpdatePackageAssetsProvider, IFittingService
    {
        /// <summary>
        /// Both parcel lengths default to ParcelDataByteLength.TwoFiftySix (the largest), and the application package and
        /// parameter script package can be limited separately.
        /// </summary>
        Task<IDeviceFirmwareUpdateService> GetDeviceFirmwareUpdateServiceAsync(
            IDeviceFirmwareUpdatePackage updatePackage,
            ParcelDataByteLength applicationPackageMaxParcelLength = ParcelDataByteLength.TwoFiftySix, 
            ParcelDataByteLength parameterScriptPackageMaxParcelLength = ParcelDataByteLength.TwoFiftySix, 
            DeviceFirmwareUpdateConfiguration configuration = null
            );
        
    }
}
