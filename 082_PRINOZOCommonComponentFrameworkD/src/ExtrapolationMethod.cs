namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// How <see cref="Spectrum"/> fills in levels outside its frequency range.
    /// </summary>
    public enum ExtrapolationMethod
    {
        HorizontalExtension,
        LineFitWithMaximumLimit,

        /// <summary>Levels outside the range keep the interpolation's own continuation, unclamped.</summary>
        None,

        /// <summary>Levels outside the range follow the parabola through the three outermost bands on that side.</summary>
        Quadratic,

        /// <summary>Target match's spelling for <see cref="HorizontalExtension"/>.</summary>
        Horizontal = HorizontalExtension,

        // Methods the cognitive acuity service (054) and the environmental detection generator (034) name: distinct members.
        ReturnZero = 4,
        UsePointwisePiCalculatedValuesToEndsOfSpectrum = 5,

        // 042: edge values copied outward are the horizontal extension
        Replicating = HorizontalExtension,

        // 117's target curves: levels outside the range take the average of the two outermost bands on that side.
        AverageOfLastTwo = 6,
    }
}
