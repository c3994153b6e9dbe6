/*
 * Byte-sized enum of LPI error codes with implicit values from NoError at 0 up to ContextNotAfs at
 * 14; reordering or inserting members changes those numbers.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    public enum LpiErrorCode : byte
    {
        NoError,
        ProgrammingModeLocked,
        Initializing,
        AccessDenied,
        ParameterNotFound,
        IndexOrCountOutOfRange,
        ValueOutOfRange,
        BatteryTooLow,
        ContextNotFound,
        EnumItemNotFound,
        NotAnEnum,
        InvalidFloatConversion,
        InvalidSigned,
        GroupNotFound,
        ContextNotAfs
    }
}
