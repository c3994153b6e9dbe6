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
        MonauralTest,

        // 096 DSLIOOptions: the DSL v5 options' sources: Standard is the average (the device's lists look it up
        // as Average)
        Standard = Average,
        Spectrum = 4,
        OpenFit = 5,
        InsertLow = 6,
        InsertHigh = 7,
    }
}
