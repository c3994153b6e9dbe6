using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IHasMaximumParcelDataByteLength
    {
        Dfu.ParcelDataByteLength MaximumParcelDataByteLength { get; }
    }
}
