/*
 * Reports how many parcels make up a transfer.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IHasParcelCount
    {
        int TotalParcelCount { get; }
    }
}
