namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Unit of the levels in a fitting spectrum.
    /// </summary>
    public enum LevelUnit
    {
        dBSPL,
        dBHL,
        Gain,
        SplSpec,
        HealthLevel,

        /// <summary>The spelling most feature files use for <see cref="dBSPL"/>.</summary>
        DbSpl = dBSPL
    }
}
