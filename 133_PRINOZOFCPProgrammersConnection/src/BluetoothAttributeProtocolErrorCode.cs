namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>
    /// A list of Bluetooth protocol status response codes that result from
    /// exchange of requests and responses with devices off protocol data units
    /// (PDUs).
    /// </summary>
#pragma warning disable 1591
    public enum BluetoothAttributeProtocolErrorCode : byte {
        /// <summary>
        /// These are ATT error codes carried in protocol responses. The byte values are assigned by
        /// Bluetooth and must not change.
        /// </summary>
        Success                             = 0x00,
        InvalidHandle                       = 0x01,
        ReadNotPermitted                    = 0x02,
        WriteNotPermitted                   = 0x03,
        InvalidPDU                          = 0x04,
        InsufficientAuthentication          = 0x05,
        RequestNotSupported                 = 0x06,
        InvalidOffset                       = 0x07,
        InsufficientAuthorization           = 0x08,
        PrepareQueueFull                    = 0x09,
        AttributeNotFound                   = 0x0A,
        AttributeNotLong                    = 0x0B,
        InsufficientEncryptionKeySize       = 0x0C,
        InvalidAttributeValueLength         = 0x0D,
        UnlikelyError                       = 0x0E,
        /// <summary>
        /// Devices often answer with this code, or with 0x05, when a bond must be established or
        /// encrypted first.
        /// </summary>
        InsufficientEncryption              = 0x0F
    }
#pragma warning restore 1591
}
