using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The configuration a hearing aid reports.
    /// </summary>
    public interface IDeviceConfigurationGattCharacteristic : IGattCharacteristic
    {
        Task<DeviceConfiguration> ReadDeviceConfigurationAsync();
    }
}
