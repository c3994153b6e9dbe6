namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// How <see cref="Spectrum"/> fills in levels between its frequencies.
    /// </summary>
    public enum InterpolationAlgorithm
    {
        Linear,
        LogX,
        AkimaSpline,
        Weighted,
        PiecewiseCubicHermiteInterpolation,

        /// <summary>Cubic Hermite through the bands, each tangent the slope between its two neighbours.</summary>
        CatmullRomSplines,

        // How these two shape the curve is given nowhere: they take the straight line, as Linear does.
        Exponential,
        CompressionRatioShaping,

        /// <summary>Target match's spelling: cubic read as <see cref="PiecewiseCubicHermiteInterpolation"/>.</summary>
        Cubic = PiecewiseCubicHermiteInterpolation,

        // The environmental detection generator's (034) algorithm: a distinct member.
        InterpolationCurveFittingPi = 8,

        // 065: PCHIP is the piecewise cubic Hermite interpolation
        PchipSpline = PiecewiseCubicHermiteInterpolation,

        // 042: a straight line between the two neighbours is the linear interpolation
        LineTwoNeighbours = Linear,
    }
}
