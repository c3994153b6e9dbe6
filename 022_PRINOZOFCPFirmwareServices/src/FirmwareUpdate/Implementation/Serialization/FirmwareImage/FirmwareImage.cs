/*
 * Base for images built from a deserialized image entry: it keeps the data directory, directory
 * service, memory bank properties and the entry for subclasses. Subclasses implement GetImageAsync
 * and resolve file paths with DataPath. The encryption type comes from the file paths in the
 * entry.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.Extensions.System;
    using Common.Parameters.MemoryModel;
    using Common.Serialization;

    public abstract class FirmwareImage : IFirmwareImage
    {
        private readonly string _dataDirectory;

        protected readonly Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties;
        protected readonly FirmwareImageEntity ImageEntity;

        protected readonly IDirectoryService DirectoryServiceProtected;

        protected FirmwareImage(string dataDirectory, IDirectoryService directoryService,
            FirmwareImageEntity deserializedFirmwareImage, Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            // A null directory service falls back to the shared default, while the other three
            // arguments are required and throw if missing.
            DirectoryServiceProtected = directoryService ?? DirectoryService.Common;
            _dataDirectory = dataDirectory.ThrowIfNullOrWhiteSpace(nameof(dataDirectory));
            MemoryBankProperties = memoryBankProperties.ThrowIfNull(nameof(memoryBankProperties));
            ImageEntity = deserializedFirmwareImage.ThrowIfNull(nameof(deserializedFirmwareImage));
        }

        public abstract Task<IObjectFile> GetImageAsync();

        public virtual FirmwareEncryptionType EncryptionType
        {
            get
            {
                // The match is case-sensitive, and a single path containing it marks the whole
                // image as unencrypted, even if other files do not match.
                bool isDevImage = ImageEntity.Files.Any((x) => x.Path.Contains("development"));
                return isDevImage ? FirmwareEncryptionType.Unencrypted : FirmwareEncryptionType.Encrypted;
            }
        }

        protected string DataPath(string relativePath)
        {
            // Path.Combine returns relativePath unchanged if it is rooted, so an absolute path in
            // the entry bypasses the data directory.
            string filePath = Path.Combine(_dataDirectory, relativePath);

            return DirectoryServiceProtected.FindEncryptedFilePath(filePath);
        }
    }
}
