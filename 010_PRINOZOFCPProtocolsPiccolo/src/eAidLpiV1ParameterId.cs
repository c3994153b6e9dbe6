namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// LPI V1 parameter ids the protocol reads by id. The boot count is 203, read with 5 as the
    /// wired connection (111) reads it.
    /// </summary>
    public enum eAidLpiV1ParameterId : ushort
    {
        OptionalNumberOfResetsSinceFactoryFit = 203,
    }
}
