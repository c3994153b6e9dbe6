/*
 * Starts switching to the new image once the parameter script package has been validated.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdateStartImageSwitch
    {
        System.Threading.Tasks.Task StartImageSwitchAfterParameterScriptPackageValidatedAsync();
    }
}
