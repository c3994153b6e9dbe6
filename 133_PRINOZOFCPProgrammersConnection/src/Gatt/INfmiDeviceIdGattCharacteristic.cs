using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The near-field magnetic link id of this hearing aid.
    /// </summary>
    public interface INfmiDeviceIdGattCharacteristic : IGattCharacteristic
    {
        Task<int> ReadNfmiDeviceIdAsync();
    }
}
