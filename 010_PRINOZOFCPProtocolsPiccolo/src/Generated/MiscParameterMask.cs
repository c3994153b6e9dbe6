namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The bit masks of a later protocol's mode state (the fitting-entry task of 111 tests the first for the mute); written
    /// from that caller.
    /// </summary>
    [System.FlagsAttribute]
    public enum MiscParameterMask : int
    {
        None = 0,
        Mask01 = 1,
    }
}
