using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PRINOZO.Common.Encryption
{
    /// <summary>
    /// Encrypts and decrypts the program's data files and values. Decrypting recognizes encrypted data by
    /// its header and passes data without it through unchanged, so a caller can read a file that may or
    /// may not be encrypted.
    /// </summary>
    public static class DataEncryptor
    {
        /// <summary>
        /// The password used when a caller gives none.
        /// </summary>
        private const string DefaultPassword = "PRINOZO.Common.Encryption.DataEncryptor";

        public static Encryptor GetEncryptor(EncryptionType encryptionType) => new Encryptor(encryptionType);

        /// <summary>
        /// Returns a stream that encrypts what is written to it into <paramref name="target"/>; disposing it
        /// completes the data and leaves <paramref name="target"/> open.
        /// </summary>
        public static Stream Encrypt(Stream target, EncryptionType encryptionType, string password = null)
        {
            return GetEncryptor(encryptionType).CreateEncryptingStream(target, password ?? DefaultPassword);
        }

        public static byte[] Encrypt(byte[] data, EncryptionType encryptionType, string password = null)
        {
            return GetEncryptor(encryptionType).Encrypt(data, password ?? DefaultPassword);
        }

        /// <summary>
        /// Returns a stream of the plain data read from <paramref name="source"/>, which stays open.
        /// </summary>
        /// <exception cref="System.Security.Cryptography.CryptographicException">The password is not the one the data was encrypted with.</exception>
        public static Stream Decrypt(Stream source, string password = null)
        {
            var mark = new byte[Encryptor.Mark.Length];
            var read = source.ReadAtLeast(mark, mark.Length, throwOnEndOfStream: false);
            if (read == mark.Length && mark.SequenceEqual(Encryptor.Mark))
            {
                return Encryptor.CreateDecryptingStream(source, password ?? DefaultPassword);
            }

            var plain = new MemoryStream();
            plain.Write(mark, 0, read);
            source.CopyTo(plain);
            plain.Position = 0;
            return plain;
        }

        public static byte[] Decrypt(byte[] data, string password = null)
        {
            using var source = new MemoryStream(data);
            using var plain = Decrypt(source, password);
            using var result = new MemoryStream();
            plain.CopyTo(result);
            return result.ToArray();
        }

        /// <summary>
        /// Reads the file at <paramref name="filePath"/>, decrypts it when it is encrypted, and returns its UTF-8 text.
        /// </summary>
        public static string DecryptToString(string filePath)
        {
            return Encoding.UTF8.GetString(Decrypt(File.ReadAllBytes(filePath)));
        }
    }
}
