using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The serial number of a hearing aid.
    /// </summary>
    public interface ISerialNumberGattCharacteristic : IGattCharacteristic
    {
        Task<string> ReadSerialNumberAsync();
    }
}
