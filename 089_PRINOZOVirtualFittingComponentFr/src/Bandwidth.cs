namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Measurement bandwidth of an output spectrum.
    /// </summary>
    public enum Bandwidth
    {
        ThirdOctave,
        HundredHz,

        /// <summary>The tinnitus channels' own bands; <c>FittingSpectrum</c> stores only the two bandwidths above.</summary>
        SixtyFourBands,

        /// <summary>
        /// The spellings callers use for the broad third-octave bandwidth that a fitting spectrum
        /// stores and converts to <see cref="HundredHz"/> narrow bands (vent interaction minimizers,
        /// Music and NAL-NL2 maximum targets, 065's target views, 054's real-time provider, 004's gain acclimation).
        /// </summary>
        Full = ThirdOctave,
        Wideband = ThirdOctave,
        Standard = ThirdOctave,
        Broadband = ThirdOctave,
        BroadbandResults = ThirdOctave,

        /// <summary>The WFA formula's spelling for <see cref="HundredHz"/>, the one bandwidth named in hertz.</summary>
        Hertz = HundredHz,

        // The broad band as the audiometer (111) and swap fit (054) spell it.
        Bb = ThirdOctave,
        Regular = ThirdOctave,

        // 065: the narrow (100 Hz) bands
        Narrowband = HundredHz,
        FullNarrow = HundredHz,

        // members the application main part (042) uses
        Warped = 3
    }
}
