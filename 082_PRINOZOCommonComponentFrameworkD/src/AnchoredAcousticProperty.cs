namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// The frame in which an acoustic value pair holds its value: measurable (acoustic) or device
    /// (digital).
    /// </summary>
    public enum AnchoredAcousticProperty
    {
        Acoustic,
        Digital,

        /// <summary>The gain of the pair, read like <see cref="Acoustic"/> by the value translators.</summary>
        Gain,

        // 117: a level rebuilt from its digital and acoustic values with no anchored property
        None,
    }
}
