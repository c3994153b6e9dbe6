namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
    /// <summary>
    /// Parcel data that controls the update (begin or end of a file, image or block) instead of
    /// carrying memory contents.
    /// </summary>
    public interface IDeviceFirmwareUpdateControlParcelData : IDeviceFirmwareUpdateParcelData
    {
        DfuControlParcelsV1 ControlParcelType { get; }
    }
}
