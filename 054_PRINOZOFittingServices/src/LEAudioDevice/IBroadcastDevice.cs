/*
 * Declares a broadcast device as a unique id, a broadcast list position, an identifier, and
 * vendor, product and version numbers.
 */
namespace PRINOZO.Fitting.Services.LEAudioDevice
{
    public interface IBroadcastDevice
    {
        uint UniqueId { get; }
        int BroadcastListIndex { get; }
        BroadcastDeviceIdentifier DeviceIdentifier { get; }
        int VendorId { get; }
        int ProductId { get; }
        int ProductVersion { get; }
    }
}
