namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    /// <summary>
    /// The identities the manufacturer data area holds, each in a memory block of its own.
    /// </summary>
    public enum MdaIdentityType
    {
        Fitting = 0,

        Audiology,

        Engineering,
    }

    /// <summary>
    /// The value types of manufacturer data area parameters.
    /// </summary>
    public enum MdaParameterType
    {
        UnsignedInt = 0,

        UnsignedLong,

        Boolean,

        String,

        DateTime,

        DateTimeOffset,
    }
}
