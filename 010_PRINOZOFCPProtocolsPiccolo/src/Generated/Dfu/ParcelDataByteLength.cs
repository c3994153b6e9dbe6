namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
    /// <summary>
    /// The data sizes a firmware update parcel can have; each value is its size in bytes, None is no
    /// data.
    /// </summary>
    public enum ParcelDataByteLength : uint
    {
        None = 0,
        Sixteen = 16,
        ThirtyTwo = 32,
        SixtyFour = 64,
        OneTwentyEight = 128,
        TwoFiftySix = 256,

        // 065: its spelling of 256
        _256 = TwoFiftySix,
    }
}
