namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Constants for the Zenrovio serial protocol.
    /// </summary>
    public static class ZenrovioConstants
    {
        /// <summary>
        /// SSI identify command code
        /// </summary>
        public const int IdentifyCommandCode = 5;
    }
}
