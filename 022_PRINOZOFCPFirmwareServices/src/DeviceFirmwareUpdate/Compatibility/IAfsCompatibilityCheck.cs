/*
 * Asynchronously compares the source with a target firmware package and reports compatibility as
 * CompatibilityResults flags.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility
{
    public interface IAfsCompatibilityCheck
    {
        Task<CompatibilityResults> GetAreSourceAndTargetPackageAfsCompatibleAsync(IDeviceFirmwareUpdatePackage targetFirmwarePackage);
    }
}
