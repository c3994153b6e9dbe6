namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The kinds of program a later protocol's volume state reports (the fitting-entry task of 111 tests the tinnitus
    /// ones); written from that caller, the bits in the order it names them.
    /// </summary>
    [System.FlagsAttribute]
    public enum ProgramType : int
    {
        None = 0,
        TinnitusMuteProgram = 1,
        TinnitusWhiteNoiseProgram = 2,
    }
}
