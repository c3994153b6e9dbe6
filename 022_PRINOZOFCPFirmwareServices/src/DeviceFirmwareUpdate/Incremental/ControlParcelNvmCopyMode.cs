/*
 * Selects how NVM data is copied: None (0), Incremental (1) or Differential (2).
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
    public enum ControlParcelNvmCopyMode
    {
        None = 0,
        Incremental,
        Differential,
    }
}
