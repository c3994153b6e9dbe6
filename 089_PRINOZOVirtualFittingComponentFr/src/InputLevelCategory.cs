namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Input level band of a target or response; FittingSpectrum.GetInputLevelCategory sorts input levels into it.
    /// </summary>
    public enum InputLevelCategory
    {
        Soft,
        Moderate,
        Loud,
        Max
    }
}
