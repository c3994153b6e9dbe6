namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Source of the real-ear unaided gain.
    /// </summary>
    public enum RealEarUnaidedGainType
    {
        Average,
        Off,
        Nal,

        // 096 DSLIOOptions: the DSL v5 options' sources: Standard is the average (the device's lists look it up
        // as Average)
        Standard = Average,
        Spectrum = 3,
        Male = 4,
        Female = 5,
    }
}
