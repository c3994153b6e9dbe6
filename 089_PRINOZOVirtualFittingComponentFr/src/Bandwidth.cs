namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Measurement bandwidth of an output spectrum.
    /// </summary>
    public enum Bandwidth
    {
        ThirdOctave,
        HundredHz
    }
}
