namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Something that knows a BLE device's identity.
    /// </summary>
    public interface IHasBleDeviceIdentity
    {
        IBleDeviceIdentity? DeviceIdentity { get; }

        bool BondExists { get; }

        bool IsIdentified { get; }
    }
}
