/*
 * Holds a boot address as an unsigned integer that callers can both read and set.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IBootAddressProvider
    {
        uint BootAddress { get; set; }
    }
}
