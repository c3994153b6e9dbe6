/*
 * Declares a bonded device as a unique id, a list position and a category.
 */
namespace PRINOZO.Fitting.Services.LEAudioDevice
{
    public interface IBondedDevice
    {
        uint UniqueId { get; }
        int ListIndex { get; }
        BondedDeviceCategory DeviceCategory { get; }
    }
}
