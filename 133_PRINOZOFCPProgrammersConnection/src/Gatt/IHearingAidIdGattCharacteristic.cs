namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The id of a hearing aid, which is its serial number.
    /// </summary>
    public interface IHearingAidIdGattCharacteristic : ISerialNumberGattCharacteristic
    {
    }
}
