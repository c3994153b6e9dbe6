namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Transducer the audiogram was measured with.
    /// </summary>
    public enum AudiometryType
    {
        InsertHeadphone,
        Headphone
    }
}
