using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The firmware and configuration versions of a hearing aid.
    /// </summary>
    public interface IVersionsGattCharacteristic : IGattCharacteristic
    {
        Task<VersionsCharacteristicData> ReadVersionsAsync();
    }
}
