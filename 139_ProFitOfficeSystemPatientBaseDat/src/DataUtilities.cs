using System;
using System.IO;
using System.Globalization;
using System.Security;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Static helpers only; the private constructor prevents instances from being created.
    /// </summary>
    public class DataUtilities
    {
        private const string DefaultDatabaseName = "PatientBase";

        private DataUtilities() {}

        /// <summary>
        /// Compress a base-64 encoded data string using bzip2
        /// </summary>
        /// <param name="base64DataString">base-64 encoded string containing the data to compress</param>
        /// <returns>base-64 encoded string containing the compressed data</returns>
        public static string CompressData(string base64DataString)
        {
            // Blank input returns an empty string, not null, and skips base-64 decoding.
            if (string.IsNullOrWhiteSpace(base64DataString))
                return string.Empty;
            var data = System.Convert.FromBase64String(base64DataString);
            using (var dataStream = new MemoryStream(data))
            {
                // A block size of 9 is the largest bzip2 block size.
                using (var compressStream = ProFit.OfficeSystem.DataCompressionExtensions.CompressBZip2(dataStream, 9))
                {
                    byte[] compressedArray = compressStream.ToArray();
                    return System.Convert.ToBase64String(compressedArray);
                }
            }
        }

        /// <summary>
        /// Decompress a base-64 encoded data string using bzip2
        /// </summary>
        /// <param name="base64CompressedDataString">base-64 encoded string containing the compressed data</param>
        /// <returns>base-64 encoded string containing the decompressed data</returns>
        public static string InflateData(string base64CompressedDataString)
        {
            if (string.IsNullOrWhiteSpace(base64CompressedDataString))
                return string.Empty;
            try {
                var compressedData = System.Convert.FromBase64String(base64CompressedDataString);
                using (var dataStream = new MemoryStream(compressedData)) 
                {
                    // Any data without the bzip2 signature is treated as a zip archive holding an
                    // entry named "ActionData". The check is skipped for an empty stream, which
                    // then goes to the bzip2 path.
                    if (dataStream.Length > 0 && !ProFit.OfficeSystem.DataCompressionExtensions.IsBZip2CompressedData(dataStream)) 
                    {
                        using (var inflatedStream = ProFit.OfficeSystem.DataCompressionExtensions.DecompressZipArchiveEntry(dataStream, "ActionData")) 
                        {
                            return System.Convert.ToBase64String(inflatedStream.ToArray());
                        }
                    }
                    using (var inflatedStream = ProFit.OfficeSystem.DataCompressionExtensions.DecompressBZip2(dataStream)) 
                    {
                        return System.Convert.ToBase64String(inflatedStream.ToArray());
                    }
                }
            } catch (Exception e) {
                // Every failure, including bad base-64, is wrapped in a plain Exception with the
                // original kept as the inner exception.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "Could not inflate action data: {0}. Check inner exception for details.", e.Message), e);
            }
        }

        /// <summary>
        /// Remove problematic characters from the DB name
        /// </summary>
        /// <param name="databaseName">string containing the database name</param>
        /// <returns></returns>
        public static string ReplaceProblemCharsInStringDatabaseName(string databaseName)
        {
            // Each listed character becomes an underscore, so different inputs such as "a:b" and
            // "a/b" map to the same name.
            return databaseName
                .Replace("<", "_")
                .Replace(">", "_")
                .Replace(":", "_")
                .Replace("\"", "_")
                .Replace("/", "_")
                .Replace("\\", "_")
                .Replace("|", "_")
                .Replace("?", "_")
                .Replace("*", "_")
                .Replace(";", "_")
                .Replace("'", "_")
                .Replace("]", "_");
        }

        /// <summary>
        /// Find a database name that doesn't conflict with an existing DB that has already been created.
        /// </summary>
        /// <param name="databaseName">The database name to use as a base</param>
        /// <returns>A database name that's available</returns>
        public static string GetAvailableDatabaseName(string databaseName)
        {
            // A null or empty name falls back to "PatientBase".
            var dbName = DefaultDatabaseName;
            if (!string.IsNullOrEmpty(databaseName))
            {
                dbName = ReplaceProblemCharsInStringDatabaseName(databaseName);
            }

            var databaseDataFile = string.Format(CultureInfo.InvariantCulture, "{0}.mdf", dbName);
            var databaseLogFile = string.Format(CultureInfo.InvariantCulture, "{0}_log.ldf", dbName);

            var dataFilesFolder = PatientBaseConfigServiceClient.PatientBaseDataFilesFolder;
            var dbDataFilePath = Path.Combine(dataFilesFolder, databaseDataFile);
            var dbLogFilePath = Path.Combine(dataFilesFolder, databaseLogFile);
            // A name is only free when neither the .mdf file nor the _log.ldf file exists, because
            // SQL Server creates both.
            if (!File.Exists(dbDataFilePath) && !File.Exists(dbLogFilePath))
            {
                return dbName;
            }
            else
            {
                // Suffixes start at _1 and go up by one until a free pair of files is found, for
                // example PatientBase_1 and then PatientBase_2.
                var dbIndex = 1;
                string candidateName;
                do {
                    // dbIndex++ is a post-increment, so the first candidate uses 1.
                    candidateName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", dbName, dbIndex++);
                    databaseDataFile = string.Format(CultureInfo.InvariantCulture, "{0}.mdf", candidateName);
                    databaseLogFile = string.Format(CultureInfo.InvariantCulture, "{0}_log.ldf", candidateName);
                    dbDataFilePath = Path.Combine(dataFilesFolder, databaseDataFile);
                    dbLogFilePath = Path.Combine(dataFilesFolder, databaseLogFile);
                }
                while (File.Exists(dbDataFilePath) || File.Exists(dbLogFilePath));
                return candidateName;
            }
        }

        /// <summary>
        /// Copy a plain string into a read-only SecureString
        /// </summary>
        /// <param name="unsecureString">the string to copy</param>
        /// <returns>a read-only SecureString holding the characters of the string</returns>
        public static SecureString MakeSecure(string unsecureString)
        {
            // A null argument throws NullReferenceException at ToCharArray.
            var secureString = new SecureString();
            foreach (char character in unsecureString.ToCharArray())
            {
                secureString.AppendChar(character);
            }
            // Made read-only so the caller cannot append to the returned value.
            secureString.MakeReadOnly();
            return secureString;
        }
    }
}
