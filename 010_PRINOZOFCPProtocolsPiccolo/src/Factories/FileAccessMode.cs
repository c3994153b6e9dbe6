namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// For testing only, these are file access modes.
    /// </summary>
    public enum FileAccessMode : byte
    { 
        /// <summary>
        /// Zero means no valid mode.
        /// </summary>
        Invalid = 0,
        NoAccess = Invalid,
        Read = 1,
        Write = 2
    }
}
