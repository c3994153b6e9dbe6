/*
 * Command contract that asks the device to carry out one firmware upgrade operation, chosen from
 * DfuRequestsV1, and returns its DfuErrors code.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.RequestV1 instead.")]
    public interface IDeviceFirmwareUpgradeRequestOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DfuErrors> RequestOperationAsync(DfuRequestsV1 requestType);
    }
}
