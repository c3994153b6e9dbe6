/*
 * Wraps one deserialized decryption entry and a data directory, and turns the raw XML values into
 * checked, ready-to-use values. File paths in the entry are combined with the directory and
 * resolved to their encrypted file paths. The key pointers are checked and parsed into an array of
 * eight slots indexed by position. The module file is decrypted each time its contents are read,
 * and its format string is parsed into an enum value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    public class DecryptionData : IDecryptionData
    {
        /// <summary>
        /// The key pointer list must contain exactly this many entries, and each index must fall in
        /// the range 0 to 7.
        /// </summary>
        private const int KeyPointerCount = 8;

        private readonly DecryptionDataEntity _entity;
        private readonly string _dataDirectory;

        public DecryptionData(DecryptionDataEntity deserializedDecryptionData, string dataDirectory)
        {
            _dataDirectory = dataDirectory.ThrowIfNull(nameof(dataDirectory));
            _entity = deserializedDecryptionData.ThrowIfNull(nameof(deserializedDecryptionData));
        }

        public IReadOnlyList<FirmwareVersion> FirmwareVersions => _entity.FirmwareVersions;

        public string FirmwareMetadataPath => DataPath(_entity.FirmwareMetadata.Path);

        public IReadOnlyList<ushort> KeyPointers
        {
            get
            {
                // A missing KeyPointers element gives null rather than an exception.
                if (_entity.KeyPointers == null)
                {
                    return null;
                }

                // A new array is built on every get, so callers can change the result without
                // touching the entity.
                var keys = new ushort[KeyPointerCount];
                if (_entity.KeyPointers.Length != KeyPointerCount)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid decryption key pointers. Expected {0} values, but read {1}.", KeyPointerCount, _entity.KeyPointers.Length));
                }

                foreach (KeyPointer pointer in _entity.KeyPointers)
                {
                    int index = pointer.Index;
                    if (index < 0 || index >= KeyPointerCount)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid decryption key pointer. Index {0} is out of bounds.", index));
                    }

                    // A slot that is still 0 counts as unfilled.
                    if (keys[index] != 0)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid decryption key pointers. Two pointers cannot share index {0}.", index));
                    }

                    // Skips the first two characters and parses the next four as hex. For example,
                    // "0x1A2B" gives 6699. A value shorter than six characters makes Substring
                    // throw.
                    keys[index] = ushort.Parse(pointer.Value.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return keys;
            }
        }

        private string DecryptionModulePath => DataPath(_entity.DecryptionModule.Path);

        /// <summary>
        /// Decrypts the module file from disk on every access, and the result is not cached.
        /// </summary>
        public string DecryptionModuleContents => DataEncryptor.DecryptToString(DecryptionModulePath);

        /// <summary>
        /// Enum.Parse here is case-sensitive, and an unknown name throws ArgumentException.
        /// </summary>
        public CfxAndRCoreFile.Format DecryptionModuleFileFormat => (CfxAndRCoreFile.Format)Enum.Parse(typeof(CfxAndRCoreFile.Format), _entity.DecryptionModule.Format);

        private string DataPath(string relativePath)
        {
            var path = System.IO.Path.Combine(_dataDirectory, relativePath);
            // Uses the shared DirectoryService.Common and not an injected service.
            return DirectoryService.Common.FindEncryptedFilePath(path);
        }
    }
}
