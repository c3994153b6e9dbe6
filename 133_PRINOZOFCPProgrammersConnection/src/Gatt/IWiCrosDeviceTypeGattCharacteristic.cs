using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The CROS device type of a hearing aid.
    /// </summary>
    public interface IWiCrosDeviceTypeGattCharacteristic : IGattCharacteristic
    {
        Task<CrosDeviceType> ReadWiCrosDeviceTypeAsync();
    }
}
