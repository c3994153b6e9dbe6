using System;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The extended properties bit field of a circuit configuration row
    /// (EXTENDED_ATTRIBUTES_ENUM_VALUE).
    /// </summary>
    [Flags]
    public enum CircuitConfigurationExtendedPropertiesFlags
    {
        None = 0,
        InwardFacingMic = 1,
    }
}
