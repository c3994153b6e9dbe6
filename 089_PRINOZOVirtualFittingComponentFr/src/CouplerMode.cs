namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Acoustic reference a fitting spectrum is given in.
    /// </summary>
    public enum CouplerMode
    {
        RealEar,
        TwoCc,
        Insertion
    }
}
