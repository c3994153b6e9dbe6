using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Builds the characteristic of type <typeparamref name="T"/> for a connection, or null when the device lacks it.
    /// </summary>
    public interface IGattCharacteristicFactory
    {
        Task<T?> CreateGattCharacteristicAsync<T>(IBluetoothGattAccess bluetoothGattAccess)
            where T : class, IGattCharacteristic;
    }
}
