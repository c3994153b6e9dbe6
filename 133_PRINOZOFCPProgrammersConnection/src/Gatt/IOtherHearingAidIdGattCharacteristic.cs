using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The serial number of the hearing aid on the other side.
    /// </summary>
    public interface IOtherHearingAidIdGattCharacteristic : IGattCharacteristic
    {
        Task<string> ReadOppositeSideSerialNumberAsync();
    }
}
