using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The near-field magnetic link id of the hearing aid on the other side.
    /// </summary>
    public interface IOppositeSideNfmiDeviceIdGattCharacteristic : IGattCharacteristic
    {
        Task<int> ReadOppositeSideNfmiDeviceIdAsync();
    }
}
