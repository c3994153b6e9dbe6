/*
 * Gives byte identifiers for file types. No member is named for values 0x02 through 0x07, so
 * casting such a byte yields an unnamed value.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// For testing only, these are type identifiers.
    /// </summary>
    public enum FileType : byte
    {
        FileSystem = 0x00,
        Directory = 0x01,

        ContextData = 0x08,
        Log = 0x09,

        VoiceIndicator = 0x0A,
        ParameterMetadata = 0x0B,
        FailsafeTest = 0x0C,
        DeviceFirmwareUpdatePackage = 0x0D,
        DeviceFirmwareUpdateScript = 0x0E,
        Cookie = 0x0F,
        ExceptionTrace = 0x10,
        BleFaultLog = 0x11
    }
}
