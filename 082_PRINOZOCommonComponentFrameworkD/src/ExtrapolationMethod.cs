namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// How <see cref="Spectrum"/> fills in levels outside its frequency range.
    /// </summary>
    public enum ExtrapolationMethod
    {
        HorizontalExtension,
        LineFitWithMaximumLimit
    }
}
