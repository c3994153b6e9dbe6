namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// The second part of a remote programming message kind: the side or direction it belongs to.
    /// </summary>
    public enum MessageSide
    {
        None,
        Left,
        Right,
        Both,
        Local,
        Remote,
        Incoming,
        Outgoing,
        ProgrammerFcp,
        ProgrammerTcp
    }
}
