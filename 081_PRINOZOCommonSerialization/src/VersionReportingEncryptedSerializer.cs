/*
 * Reports the version of an encrypted serialization by decrypting the stream with the stored
 * password and asking the wrapped serializer to read the version from the plain data. The
 * constructor only accepts a version-reporting wrapped serializer, which the cast relies on.
 */
using PRINOZO.Common.Encryption;
using System;
using System.IO;

namespace PRINOZO.Common.Serialization
{
    /// <inheritdoc cref="EncryptedSerializer{T}" path="*[not(self::param)]" />
    public class VersionReportingEncryptedSerializer<T> : EncryptedSerializer<T>, IVersionReportingSerializer<T>
    {
        /// <inheritdoc cref="EncryptedSerializer{T}.EncryptedSerializer(ISerializer{T},string?,EncryptionType?)" path="/param" />
        public VersionReportingEncryptedSerializer(IVersionReportingSerializer<T> wrappedSerializer, string? password = null, EncryptionType? encryptionMode = null)
            : base(wrappedSerializer, password, encryptionMode)
        {
        }

        /// <inheritdoc />
        public System.Version GetVersion(Stream serialization)
        {
            // The decrypted stream stays open until GetVersion returns, after the wrapped
            // serializer has read it.
            using var decryptedSerialization = DataEncryptor.Decrypt(serialization, Password);
            return ((IVersionReportingSerializer<T>)WrappedSerializer).GetVersion(decryptedSerialization);
        }
    }
}
