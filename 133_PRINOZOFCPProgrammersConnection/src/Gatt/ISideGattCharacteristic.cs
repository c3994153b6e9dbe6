using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The side a hearing aid is fitted to.
    /// </summary>
    public interface ISideGattCharacteristic : IGattCharacteristic
    {
        Task<Side> ReadSideAsync();
    }
}
