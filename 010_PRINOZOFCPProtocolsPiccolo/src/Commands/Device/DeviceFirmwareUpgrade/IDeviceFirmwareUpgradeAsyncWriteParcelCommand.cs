/*
 * Command contract that transfers one firmware update parcel and starts writing it, returning a
 * DfuErrors code. The parcel is given either as type, sequence number and bytes, or as one
 * IDeviceFirmwareUpdateParcel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelAsyncV1 instead.")]
    public interface IDeviceFirmwareUpgradeAsyncWriteParcelCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DfuErrors> TransferParcelAndStartWriteAsync(DfuParcelTypes parcelType, int sequenceNumber, IReadOnlyCollection<byte> data);

        Task<DfuErrors> TransferParcelAndStartWriteAsync(IDeviceFirmwareUpdateParcel parcel);
    }
}
