namespace ProFit.Framework.Communications.Audiometer
{
    /// <summary>
    /// Specifies whether the level will be played at.
    /// </summary>
    public enum AudiometerLevelUnit
    {
        /// <summary>
        /// SPL is 0, so a level unit that is not set defaults to SPL, not HL.
        /// </summary>
        SPL = 0,
        HL,

        // Ear-level dB, which the audiometer passes through unchanged (another unit of the callers).
        EarLeveldB,

        // 065: its spelling of HL
        HLdB = HL,

        // 042 Commands/Directors: names the commands and directors use
        DbHL = HL,

        // 042 (the verify-loudness decorator's tones): its spelling of SPL
        SplDb = SPL
    }
}
