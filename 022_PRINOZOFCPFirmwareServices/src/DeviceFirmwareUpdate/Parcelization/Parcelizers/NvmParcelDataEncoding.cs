/*
 * How NVM parcel data is encoded: None, Compressed or Differential.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    public enum NvmParcelDataEncoding
    {
        None,
        Compressed,
        Differential,
    }
}
