/*
 * Command contract that reads the firmware upgrade package capabilities as a set of integers, so
 * each value appears once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageCapabilitiesV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetPackageCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> GetPackageCapabilitiesAsync();
    }
}
