/*
 * Results of creating a package parcelizer; two of them call for an agent reset.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public enum PackageParcelizerCreationError
    {
        None,
        AgentMustBeReset,
        DisableDifferentialDfuAndResetAgent
    }
}
