namespace ProFit.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// The ear, or both, that an audiogram curve or speech point of the <see cref="AudiogramParser"/> is read for.
    /// </summary>
    public enum AudiogramSide
    {
        sideLeft,
        sideRight,
        sideBinaural,

        // 105 AudiogramReport: the report's side names
        LEFT = sideLeft,
        RIGHT = sideRight,
        BINAURAL = sideBinaural,
    }
}
