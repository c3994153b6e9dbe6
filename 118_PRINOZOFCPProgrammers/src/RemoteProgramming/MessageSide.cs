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
        /// <summary>The remote programmer's left and right hearing aid: a device connection of
        /// a side sends and receives its BLE messages under these.</summary>
        ProgrammerFcp = Left,
        ProgrammerTcp = Right
    }
}
