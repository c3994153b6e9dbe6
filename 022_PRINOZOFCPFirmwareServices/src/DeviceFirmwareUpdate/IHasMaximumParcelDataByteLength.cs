/*
 * Reports the largest parcel data length as a Dfu enum value.
 */
using Dfu = PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IHasMaximumParcelDataByteLength
    {
        Dfu.ParcelDataByteLength MaximumParcelDataByteLength { get; }
    }
}
