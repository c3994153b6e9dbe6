namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// What the swap fit does with a destination preset: copy the source environment, set Normal,
    /// or disable it.
    /// </summary>
    public enum PresetAction
    {
        Copy,
        Normal,
        Disabled
    }
}
