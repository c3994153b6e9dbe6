using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The battery level of a hearing aid, as older devices report it.
    /// </summary>
    public interface ILegacyBatteryLevelGattCharacteristic : IGattCharacteristic
    {
        Task<int> ReadBatteryLevelAsync();
    }
}
