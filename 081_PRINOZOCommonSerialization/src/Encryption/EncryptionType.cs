namespace PRINOZO.Common.Encryption
{
    /// <summary>
    /// The cipher that <see cref="DataEncryptor"/> encrypts with; it is recorded in the encrypted data, so
    /// decrypting needs only the password.
    /// </summary>
    public enum EncryptionType : byte
    {
        /// <summary>AES with a 256-bit key in 8-bit cipher feedback mode: the output is as long as the input.</summary>
        Aes256 = 1,

        /// <summary>AES with a 256-bit key in cipher block chaining mode with PKCS7 padding.</summary>
        AesWithCbc256 = 2
    }
}
