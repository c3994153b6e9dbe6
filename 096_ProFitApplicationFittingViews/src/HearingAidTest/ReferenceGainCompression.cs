namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// Compression Presets for the RTG preset type.
    /// </summary>
    public enum ReferenceGainCompression
    {
        /// <summary>
        /// Explicit values keep the numeric mapping stable.
        /// </summary>
        OneToOne = 0,
        ThreeToOne = 1
    }
}
