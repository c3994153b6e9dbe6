// Stand-in for the PatientBase sync service's client library (a Windows service of the office
// system that is not part of this source, reached over gRPC): its security client, which does the
// patient database's cryptography. This stand-in does that work in process with .NET's AES-256
// (CBC, PKCS7; the key derived from the company key and salt with PBKDF2) and SHA-256 password
// hashing. Only the members the PatientBase data code calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zenrovio.PatientBase.Sync.Service.gRPC
{
    public static class PatientBaseSecurityServiceClient
    {
        private const int DerivationIterations = 10000;
        private const string PassphraseCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

        public static byte[] GenerateAesEncryptionKey(int size) => RandomNumberGenerator.GetBytes(size);

        public static byte[] GenerateAesInitVector() => RandomNumberGenerator.GetBytes(16);

        public static byte[] Encrypt(string plainText, byte[] key, byte[] iv, byte[] salt)
        {
            using (var aes = CreateAes(key, iv, salt))
            {
                return aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            }
        }

        /// <summary>Decrypts what <see cref="Encrypt"/> made; other key material throws <see cref="CryptographicException"/>.</summary>
        public static string Decrypt(byte[] cipherText, byte[] key, byte[] iv, byte[] salt)
        {
            using (var aes = CreateAes(key, iv, salt))
            {
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipherText, aes.IV));
            }
        }

        /// <summary>Decrypts a base-64 value stored in the service's configuration with the given key.</summary>
        public static string DecryptFromBase64String(string base64CipherText, byte[] key)
        {
            if (string.IsNullOrEmpty(base64CipherText))
                return string.Empty;

            byte[] data = Convert.FromBase64String(base64CipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(key);
                byte[] iv = data.AsSpan(0, 16).ToArray();
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), iv));
            }
        }

        /// <summary>
        /// The SHA-256 hash of the password (UTF-8), base-64: the same password gives the same hash,
        /// as the database compares stored and given hashes for equality.
        /// </summary>
        public static string HashPassword(string password) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

        public static string SimpleRandomPassphraseGenerator(int length)
        {
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
                builder.Append(PassphraseCharacters[RandomNumberGenerator.GetInt32(PassphraseCharacters.Length)]);
            return builder.ToString();
        }

        private static Aes CreateAes(byte[] key, byte[] iv, byte[] salt)
        {
            var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(key, salt, DerivationIterations, HashAlgorithmName.SHA256, key.Length);
            aes.IV = iv;
            return aes;
        }
    }

    /// <summary>
    /// The service's configuration client: where the patient database files lie (the folder
    /// PROFIT_PATIENTBASE_DATA names, else PatientBase under the machine's application data).
    /// </summary>
    public static partial class PatientBaseConfigServiceClient
    {
        public static string PatientBaseDataFilesFolder =>
            Environment.GetEnvironmentVariable("PROFIT_PATIENTBASE_DATA")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PatientBase");
    }

    /// <summary>The service's answer to a company key check.</summary>
    public class KeyValidation
    {
        public Interface.ValidationResult Result { get; set; }
        public ValidationData Data { get; set; }
    }
}

namespace Zenrovio.PatientBase.Sync.Service.Interface
{
    public enum ValidationResult
    {
        Valid,
        Ok = Valid,
        Success = Valid,
        KeyValidation,
        DatabaseVersionMismatch,
    }

    /// <summary>State of a patient database the service knows of.</summary>
    public enum DbStatus
    {
        unknown,
        notfound,
        Create,
        // 114 looks for an entry just added, whose database is not made yet, as "created": the state the entry is added in.
        created = Create,
        Creating,
        Created,
        Use,
        InUse,
        NotInUse,
        Active,
        Supported,
        Upgradable,
        UpgradeNeeded,
        Upgraded,
        BackupInProgress,
        FileNotFound,
        DbError,
    }

    /// <summary>State of a synchronization with the cloud.</summary>
    public enum SyncStatus
    {
        NotRunning,
        GettingStatus,
        ReadyToDownload,
        DownloadingPackages,
        WaitingToSwitchImage,
        RunningImageSwitch,
        WaitingToConfirmImage,
        RunningImageConfirmation,
        ReadyToConfirm,
        ResettingAid,
        Complete,
        GeneralError,
        SchemaError,
    }
}
