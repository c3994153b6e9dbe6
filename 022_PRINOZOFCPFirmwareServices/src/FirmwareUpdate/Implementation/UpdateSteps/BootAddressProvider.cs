/*
 * Holds a boot address as a plain settable value without validation.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class BootAddressProvider : IBootAddressProvider
    {
        public uint BootAddress { get; set; }
    }
}
