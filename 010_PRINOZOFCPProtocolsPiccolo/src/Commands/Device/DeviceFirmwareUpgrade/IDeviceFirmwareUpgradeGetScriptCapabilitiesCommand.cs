/*
 * Command contract that reads the firmware upgrade script capabilities as a set of integers, each
 * value appearing once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetScriptCapabilitiesV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetScriptCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> GetScriptCapabilitiesAsync();
    }
}
