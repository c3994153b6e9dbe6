namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// Shared limits for wired transfers.
    /// </summary>
    public static class NoahLinkWiredConstants
    {
        /// <summary>
        /// The maximum I2c transfer size in bytes of 600.
        /// </summary>
        public static readonly uint I2CMaximumTransferSize = 600;
    }
}
