using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The battery status of a hearing aid.
    /// </summary>
    public interface IBatteryStatusGattCharacteristic : IGattCharacteristic
    {
        Task<int> ReadBatteryStatusAsync();
    }
}
