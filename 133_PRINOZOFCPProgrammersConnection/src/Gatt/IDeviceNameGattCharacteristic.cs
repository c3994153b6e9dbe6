using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The device name of the generic access service.
    /// </summary>
    public interface IDeviceNameGattCharacteristic : IGattCharacteristic
    {
        Task<string> ReadDeviceNameAsync();
    }
}
