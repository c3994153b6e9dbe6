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
        PiecewiseCubicHermiteInterpolation
    }
}
