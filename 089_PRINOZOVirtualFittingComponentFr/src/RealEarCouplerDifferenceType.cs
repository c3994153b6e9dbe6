namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Source of the real-ear-to-coupler difference.
    /// </summary>
    public enum RealEarCouplerDifferenceType
    {
        Average,
        Off,
        ItcDatalog,
        MonauralTest
    }
}
