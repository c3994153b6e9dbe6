namespace ProFit.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// The conduction of a threshold curve read by the <see cref="AudiogramParser"/>.
    /// </summary>
    public enum ConductionEnum
    {
        AirConduction,
        BoneConduction,

        // 105 AudiogramReport: the report's conduction names
        AIR = AirConduction,
        BONE = BoneConduction,
    }
}
