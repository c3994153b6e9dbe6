using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The hardware revision, read as the circuit code.
    /// </summary>
    public interface IHardwareRevisionGattCharacteristic : IGattCharacteristic
    {
        Task<string> ReadCircuitCodeAsync();
    }
}
