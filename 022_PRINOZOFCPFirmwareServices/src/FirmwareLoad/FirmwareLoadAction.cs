/*
 * Names the kinds of step in a firmware load, from device preparation through completion.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public enum FirmwareLoadAction
    {
        DevicePreparation,
        Backup,
        LoadImage,
        VerifyImage,
        Restore,
        Reboot,
        Reconnect,
        WriteParameterValues,
        Complete,
    }
}
