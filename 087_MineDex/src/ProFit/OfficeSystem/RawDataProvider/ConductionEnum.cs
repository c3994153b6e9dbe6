namespace ProFit.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// The conduction of a threshold curve read by the <see cref="AudiogramParser"/>.
    /// </summary>
    public enum ConductionEnum
    {
        AirConduction,
        BoneConduction,
    }
}
