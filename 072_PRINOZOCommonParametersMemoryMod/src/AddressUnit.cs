namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// The addressable mode of memory
    /// </summary>
    public enum AddressUnit
    {
        /// <summary>
        /// The word-addressable mode is in 32-bit words
        /// </summary>
        Bit = 0,

        /// <summary>
        /// The word-addressable mode is in 8-bit bytes
        /// </summary>
        Byte = 1,
    }
}
