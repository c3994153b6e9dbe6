namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Unit of the levels in a fitting spectrum.
    /// </summary>
    public enum LevelUnit
    {
        dBSPL,
        dBHL,
        Gain
    }
}
