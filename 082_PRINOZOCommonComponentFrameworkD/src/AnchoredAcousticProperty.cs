namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// The frame in which an acoustic value pair holds its value: measurable (acoustic) or device
    /// (digital).
    /// </summary>
    public enum AnchoredAcousticProperty
    {
        Acoustic,
        Digital
    }
}
