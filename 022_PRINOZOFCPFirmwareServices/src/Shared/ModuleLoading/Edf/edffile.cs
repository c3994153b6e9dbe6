/*
 * Builds an ObjectFile of EEPROM segments from EDF text. Load walks the lines and remembers the
 * most recent filename: value. For each eeprom_address: line it fetches that file's text through
 * the deFileAccess callback, hex-parses it with DeFile.Parse and adds it at the address scaled to
 * bytes. LoadFromFile supplies the callback, which resolves .de names relative to the EDF file's
 * own directory. Both the EDF and each data file are read with DataEncryptor.DecryptToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Edf
{
    /// <summary>
    /// Defines .EDF (Eeprom Definition File) protocol.
    /// 
    /// Example contents of an *.EDF file:
    /// 
    /// # This is an EDF file
    /// 
    /// filename: Device_A.de
    /// eeprom_address: 0x20000000
    /// </summary>
    public static class EdfFile
    {
        /// <summary>
        /// Suffix that DataPath tries when the plain data file path does not exist.
        /// </summary>
        private const string EncryptedExtension = ".enc";

        public static ObjectFile Load(string fileContents, Func<string, string> deFileAccess,
            IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            var objectFile = new ObjectFile(memoryBankProperties);

            string deFilename = null;

            // Lines are split only on '\n'; the Trim below removes any trailing '\r' left by CRLF
            // text.
            foreach (var line in fileContents.Split('\n'))
            {
                var trimmed = line.Trim();
                var tokens = trimmed.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                // Blank lines, comments and any line without exactly two tokens are skipped
                // silently. So "filename:Device_A.de" with no space, or a name containing a space,
                // is ignored rather than rejected.
                if (trimmed.StartsWith("#", StringComparison.OrdinalIgnoreCase) || (tokens.Count() != 2))
                    continue;

                var keyword = tokens[0];
                switch (keyword)
                {
                    case "filename:":
                        // The filename persists, so several eeprom_address lines after one
                        // filename each load the same data file again.
                        deFilename = tokens[1];
                        break;

                    case "eeprom_address:":
                        if (string.IsNullOrWhiteSpace(deFilename))
                            throw new FormatException("Invalid EDF file format, eeprom_address field specified before valid filename.");

                        if (!uint.TryParse(tokens[1].Replace("0x", "").Replace("0X", ""), NumberStyles.HexNumber, 
                            CultureInfo.InvariantCulture.NumberFormat, out uint address))
                        {
                            throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid EDF file format, eeprom_address field has non-hex value: '{0}'", tokens[1]));
                        }

                        // The EDF address counts EEPROM words: with a word size of 2,
                        // eeprom_address 0x10 becomes byte address 32. The indexer throws if
                        // memoryBankProperties has no Eeprom entry.
                        address *= memoryBankProperties[MemoryIdentifier.Eeprom].WordSizeInBytes;

                        objectFile.Add(MemoryIdentifier.Eeprom, 
                            new BufferSegment((int)address, DeFile.Parse(deFileAccess.Invoke(deFilename)), false));
                        break;

                    default:
                        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid EDF file format, unknown token '{0}'", tokens.First()));
                }
            }

            return objectFile;
        }

        public static ObjectFile LoadFromFile(string filePath, IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            // These argument checks sit outside the try, so their exceptions reach the caller
            // unwrapped.
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            if (memoryBankProperties == null)
                throw new ArgumentNullException(nameof(memoryBankProperties));

            try
            {
                // The *.EDF file must have the following format: "filename: name/of/some.de"
                // Use that filename to extract the bytes from the file and return the data.

                var edfDirectory = Path.GetDirectoryName(filePath);

                return Load(DataEncryptor.DecryptToString(filePath), relativeDeFilePath =>
                {
                    return DataEncryptor.DecryptToString(DataPath(edfDirectory, relativeDeFilePath));
                }, memoryBankProperties);
            }
            catch (Exception ex)
            {
                // Any other failure surfaces as FileLoadException with the cause as inner
                // exception, including format errors from Load and missing data files.
                throw new FileLoadException(string.Format(CultureInfo.InvariantCulture, "Error loading {0}", filePath), ex);
            }
        }

        private static string DataPath(string directory, string relativePath)
        {
            var deFilePath = Path.Combine(directory, relativePath);

            // Falls back to the same path with .enc appended and throws only if neither exists.
            // Whichever path is returned goes through the same DecryptToString call.
            if (!File.Exists(deFilePath))
            {
                deFilePath += EncryptedExtension;

                if(!File.Exists(deFilePath))
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "File not found: {0}", deFilePath));
            }

            return deFilePath;
        }
    }
}
