namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using PRINOZO.FCP.Protocols.Commands;

    /// <summary>
    /// Provides an implementation of <see cref="ISupportSsiChecksum"/> that for protocol that does not support SSI Checksum.
    /// </summary>
    public class NoSsiChecksumSupport : ISupportSsiChecksum
    {
        /// <summary>Gets a value whether SSI CHECKSUM  and READ_WRITE_CHECKSUM2 commands are supported by the protocol.</summary>
        /// <value>Value whether SSI CHECKSUM and READ_WRITE_CHECKSUM2 commands are supported by the protocol.</value>
        public bool IsSsiChecksumSupported
        {
            // Always false, so callers must not send SSI CHECKSUM or READ_WRITE_CHECKSUM2 through
            // a protocol that uses this class.
            get { return false; }
        }
    }
}
