namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Where an opaque device identifier comes from, and so how long it stays valid.
    /// </summary>
    public enum OpaqueBleDeviceIdentifierType
    {
        NonPublicAddress,
        PerDeviceStatic,
        Windows,
        UniqueDeviceProgrammerSystemIdentifierDefiniteIntendedSingleUse
    }
}
