/*
 * Command contract that writes one firmware update parcel and returns a DfuErrors code; the parcel
 * can be given as type, sequence number and bytes, or as one IDeviceFirmwareUpdateParcel object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelV1 instead.")]
    public interface IDeviceFirmwareUpgradeWriteParcelCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DfuErrors> WriteParcelAsync(DfuParcelTypes parcelType, int sequenceNumber, IReadOnlyCollection<byte> data);

        Task<DfuErrors> WriteParcelAsync(IDeviceFirmwareUpdateParcel parcel);
    }
}
