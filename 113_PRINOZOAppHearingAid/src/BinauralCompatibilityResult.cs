namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// The result of a binaural compatibility check.
    /// </summary>
    public enum BinauralCompatibilityResult
    {
        /// <summary>
        /// Zero is Compatible, so a default value means the pair passed the check.
        /// </summary>
        Compatible = 0,
        Monaural = 1,
        IncompatibleFirmware = 2,
        IncompatibleProductProfile = 3,
        IncompatibleProductTier = 4,
        IncompatibleCrosTransmitters = 5,
        IncompatibleCrosStyle = 6,
        IncompatibleCrosDirectionality = 7,
        IncompatibleInwardFacingMicrophone = 8,

        // 042 Commands/Directors: names the commands and directors use
        Ok = Compatible,

        // 105 Toast: the compatibility dialog's names (joined where the meaning matches, the style mismatch to the
        // CROS style check, the one style check the rules make)
        None = Compatible,
        TierMismatch = IncompatibleProductTier,
        FeatureSetMismatch = IncompatibleProductProfile,
        IFMIcFaultMismatch = IncompatibleInwardFacingMicrophone,
        WirelessTypeMismatch = 9,
        FittingTechnologyMismatch = 10,
        StyleMismatch = IncompatibleCrosStyle,
        UnknownTierMismatch = 12,
    }
}
