using System;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Turns a company's stored key string into the AES key, IV and salt once at construction, so
    /// every encrypt and decrypt call on an instance uses the same material.
    /// </summary>
    public class DataEncryptionService
    {
        private const int KeySize = 32;
        private readonly IEncryptionInfo _encryptionInfo;
        private byte[] _aesKey;
        private byte[] _aesIv;
        private byte[] _salt;

        /// <summary>
        /// Class for Hash, Encrypt, Decrypt helpers 
        /// </summary>
        /// <param name="encryptionInfo"> IEncryptionInfo encryptionInfo</param>
        public DataEncryptionService(IEncryptionInfo encryptionInfo)
        {
            _encryptionInfo = encryptionInfo;
            // Runs in the constructor, so a key string that is too short or not valid base-64
            // fails here rather than on the first encrypt call.
            Initialize();
        }

        /// <summary>
        /// Encrypt the data in the provided string using the provided key and iv. The key, iv, and salt
        /// must be the same ones used for decryptiong.
        /// </summary>
        /// <param name="dataToEncrypt">the data to encrypt (as a string)</param>
        /// <returns>An encrypted byte[]</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]   // For call stack name capture
        public byte[] EncryptForStorage(string dataToEncrypt)
        {
            // Null and empty input both come back as null, never as an encrypted empty string, so
            // stored columns stay null for blank values.
            if (string.IsNullOrEmpty(dataToEncrypt))
                return null;

            // The value is trimmed first, so leading and trailing spaces do not survive a round
            // trip through storage.
            return PatientBaseSecurityServiceClient.Encrypt(dataToEncrypt.Trim(), _aesKey, _aesIv, _salt);
        }

        /// <summary>
        /// Decrypt the data in the provided string using the provided key and iv.
        /// </summary>
        /// <param name="dataToDecrypt">the data to decrypt (as a byte array)</param>
        /// <returns>A string with the decrypted values</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]   // For call stack name capture
        public string DecryptFromStorage(byte[] dataToDecrypt)
        {
            // Null input gives null back; an empty array is still passed on for decryption.
            if (dataToDecrypt == null)
                return null;
            return PatientBaseSecurityServiceClient.Decrypt(dataToDecrypt, _aesKey, _aesIv, _salt);
        }

        /// <summary>
        /// Generate an encryption key for use in this application. This function generates a cryptographic RNG for both
        /// key and IV.
        /// 
        /// The generated key string will contain the key size (in bytes) as the first two characters.
        /// 
        /// The entire key string will consist of a base-64-encoded byte array containing the key and iv.
        /// </summary>
        /// <returns>An English-based Base64 encoded string containing the encryption key for the database</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]   // For call stack name capture
        public static string GenerateEncryptionKey()
        {
            // KeySize is 32 bytes, which is the AES-256 key length.
            byte[] key = PatientBaseSecurityServiceClient.GenerateAesEncryptionKey(KeySize);

            byte[] iv = PatientBaseSecurityServiceClient.GenerateAesInitVector();

            // Combine the size, key and IV into a single array
            byte[] encryptionString = new byte[key.Length + iv.Length];
            // The key comes first in the array and the IV follows it; Initialize splits the bytes
            // in this same order.
            for (int i = 0; i < key.Length; ++i)
            {
                encryptionString[i] = key[i];
            }
            for (int i = 0; i < iv.Length; ++i)
            {
                encryptionString[key.Length+i] = iv[i];
            }

            // MAKE SURE to return a base-64 encoded string here! The UI expects a base-64-encoded string, and it will
            // try to send it to the other serfver functions for validation.
            string base64Result = System.Convert.ToBase64String(encryptionString);
            // The size is written as a decimal prefix, so the result starts with "32" followed by
            // the base-64 text. Initialize reads exactly two characters back, so KeySize must stay
            // between 10 and 99.
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", KeySize, base64Result);
        }

        /// <summary>
        /// Hash the given password to store it securely in the database.
        /// </summary>
        /// <param name="password">The password to hash</param>
        /// <returns>A Base64-encoded byte array containing a hashed submitted password</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]   // For call stack name capture
        public static string HashPassword(string password)
        {
            // Only forwards the call; the hash format is set by the security service client.
            return PatientBaseSecurityServiceClient.HashPassword(password);
        }

        /// <summary>
        /// This function is provided to generate a random passphrase of a specific length.
        /// </summary>
        /// <param name="length">The length of returned passsword.</param>
        /// <returns>A string of random letters and numbers</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]   // For call stack name capture
        public static string SimpleRandomPassphraseGenerator(int length)
        {
            return PatientBaseSecurityServiceClient.SimpleRandomPassphraseGenerator(length);
        }

        /// <summary>
        /// Expects a key string in the form built by GenerateEncryptionKey: a two-digit byte count,
        /// then base-64 of key bytes followed by IV bytes. The IV length is whatever remains after
        /// the key bytes.
        /// </summary>
        private void Initialize()
        {
            // Get the size from the first two chars.
            int keySize = System.Convert.ToInt32(_encryptionInfo.EncryptionKey.Substring(0, 2), CultureInfo.InvariantCulture);
            // Get the byte array and fix the key size
            byte[] encryptionKeyByteArray = System.Convert.FromBase64String(_encryptionInfo.EncryptionKey.Substring(2, _encryptionInfo.EncryptionKey.Length - 2));
            // If the prefix is larger than the decoded byte count, the copy below throws
            // IndexOutOfRangeException.
            _aesKey = new byte[keySize];
            for (int i = 0; i < keySize; i++)
            {
                _aesKey[i] = encryptionKeyByteArray[i];
            }

            // With a 32-byte key and a 16-byte IV the decoded array is 48 bytes long, so 48 - 32 =
            // 16 bytes are taken for the IV.
            _aesIv = new byte[encryptionKeyByteArray.Length - keySize];
            for (int i = 0; i < encryptionKeyByteArray.Length - keySize; i++)
            {
                _aesIv[i] = encryptionKeyByteArray[keySize + i];
            }

            // Salt must be an arbitrary byte array. Use the first 16 characters of the encryption info GUID
            var encryptionKeyString = _encryptionInfo.Id.ToString().Replace("-", "");

            // A GUID has 32 hex digits once the dashes are removed, so taking the first 16 always
            // succeeds and gives a 16-byte UTF-8 salt. It is tied to Id, so changing Id makes data
            // that is already stored unreadable.
            _salt = System.Text.Encoding.UTF8.GetBytes(encryptionKeyString.Substring(0, 16));
        }
    }
}
