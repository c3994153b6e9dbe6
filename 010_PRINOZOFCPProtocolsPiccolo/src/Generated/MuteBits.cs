namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The mute states of an aid as a later protocol's control flags report them (the fitting-entry task of 111 tests
    /// them); written from that caller, the bits in the order it names them.
    /// </summary>
    [System.FlagsAttribute]
    public enum MuteBits : int
    {
        None = 0,
        TotalAid = 1,
        TinnitusMask = 2,
    }
}
