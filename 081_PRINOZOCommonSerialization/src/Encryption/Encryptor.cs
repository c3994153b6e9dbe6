using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace PRINOZO.Common.Encryption
{
    /// <summary>
    /// Encrypts with one <see cref="EncryptionType"/>. The output starts with a header holding a format
    /// mark, the encryption type, the salt and IV, and a check value of the key, then the cipher text.
    /// The key is derived from the password with PBKDF2 (SHA-256).
    /// </summary>
    public sealed class Encryptor
    {
        internal static readonly byte[] Mark = { (byte)'P', (byte)'Z', (byte)'E', 1 };

        private const int SaltLength = 16;

        private const int IvLength = 16;

        private const int KeyLength = 32;

        private const int KeyCheckLength = 8;

        private const int Iterations = 10000;

        internal Encryptor(EncryptionType encryptionType)
        {
            if (!Enum.IsDefined(typeof(EncryptionType), encryptionType))
            {
                throw new ArgumentOutOfRangeException(nameof(encryptionType), encryptionType, "Unknown encryption type.");
            }

            EncryptionType = encryptionType;
        }

        public EncryptionType EncryptionType { get; }

        /// <summary>
        /// Returns <paramref name="data"/> encrypted with <paramref name="password"/>.
        /// </summary>
        public byte[] Encrypt(byte[] data, string password)
        {
            using var output = new MemoryStream();
            using (var encrypting = CreateEncryptingStream(output, password))
            {
                encrypting.Write(data, 0, data.Length);
            }

            return output.ToArray();
        }

        /// <summary>
        /// Returns the plain data of <paramref name="data"/>; data without the encryption header is returned unchanged.
        /// </summary>
        public byte[] Decrypt(byte[] data, string password) => DataEncryptor.Decrypt(data, password);

        /// <summary>
        /// Writes the header to <paramref name="target"/> and returns a stream that encrypts what is written to it
        /// into <paramref name="target"/>; disposing it writes the last block and leaves <paramref name="target"/> open.
        /// </summary>
        internal Stream CreateEncryptingStream(Stream target, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltLength);
            var iv = RandomNumberGenerator.GetBytes(IvLength);
            var (key, keyCheck) = DeriveKey(password, salt);
            target.Write(Mark);
            target.WriteByte((byte)EncryptionType);
            target.Write(salt);
            target.Write(iv);
            target.Write(keyCheck);
            using var aes = CreateAes(EncryptionType, key, iv);
            return new CryptoStream(target, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen: true);
        }

        /// <summary>
        /// Reads the rest of the header from <paramref name="source"/>, whose format mark has been read, and
        /// returns a stream of the plain data.
        /// </summary>
        internal static Stream CreateDecryptingStream(Stream source, string password)
        {
            var header = new byte[1 + SaltLength + IvLength + KeyCheckLength];
            source.ReadExactly(header);
            var encryptionType = (EncryptionType)header[0];
            if (!Enum.IsDefined(typeof(EncryptionType), encryptionType))
            {
                throw new CryptographicException($"The data names an unknown encryption type {header[0]}.");
            }

            var salt = header.AsSpan(1, SaltLength).ToArray();
            var iv = header.AsSpan(1 + SaltLength, IvLength).ToArray();
            var (key, keyCheck) = DeriveKey(password, salt);
            if (!keyCheck.SequenceEqual(header.Skip(1 + SaltLength + IvLength)))
            {
                throw new CryptographicException("The password does not match the one the data was encrypted with.");
            }

            using var aes = CreateAes(encryptionType, key, iv);
            return new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen: true);
        }

        private static (byte[] Key, byte[] KeyCheck) DeriveKey(string password, byte[] salt)
        {
            var bytes = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeyLength + KeyCheckLength);
            return (bytes.Take(KeyLength).ToArray(), bytes.Skip(KeyLength).ToArray());
        }

        private static Aes CreateAes(EncryptionType encryptionType, byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;
            if (encryptionType == EncryptionType.Aes256)
            {
                aes.Mode = CipherMode.CFB;
                aes.FeedbackSize = 8;
                aes.Padding = PaddingMode.None;
            }
            else
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
            }

            return aes;
        }
    }
}
