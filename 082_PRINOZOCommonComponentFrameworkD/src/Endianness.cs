namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Byte order of a word array. None is the host's order; TargetPlatform is the order of the
    /// device, which is not known until it is resolved.
    /// </summary>
    public enum Endianness
    {
        None = 0,
        LittleEndian,
        BigEndian,
        TargetPlatform
    }
}
