namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
    /// <summary>
    /// One parcel of a firmware update as it is written to the device: its header and its data with
    /// the data's checksum.
    /// </summary>
    public interface IDeviceFirmwareUpdateParcel
    {
        IDeviceFirmwareUpdateParcelHeader Header { get; }

        IDeviceFirmwareUpdateParcelData ParcelDataAndChecksum { get; }
    }
}
