/*
 * Exposes an integer identifier for a package.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IHasPackageId
    {
        int PackageId { get; }
    }
}
