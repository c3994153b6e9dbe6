namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Source of the real-ear unaided gain.
    /// </summary>
    public enum RealEarUnaidedGainType
    {
        Average,
        Off,
        Nal
    }
}
