/*
 * Builds a decryption data provider from a collection file, either plain or encrypted. It checks
 * that the file exists, resolves the encrypted path, deserializes the collection and passes the
 * file's folder on as the base for relative paths.
 */
using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    public class DecryptionDataProviderFactory : IDecryptionDataProviderFactory
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<DecryptionDataCollectionEntity> _serializer;

        public DecryptionDataProviderFactory(IDirectoryService directoryService = null, ISerializer<DecryptionDataCollectionEntity> serializer = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            // By default the XML serializer is wrapped with encryption, so it can read the
            // encrypted form of the file.
            _serializer = serializer ?? new XmlSerializer<DecryptionDataCollectionEntity>().WithEncryption();
        }

        public IDecryptionDataProvider CreateDataProvider(string filepath)
        {
            filepath.ThrowIfNullOrWhiteSpace(nameof(filepath));
            // A missing file, where neither the plain nor the encrypted version exists, gives null
            // instead of an exception, and callers must handle that.
            if (!_directoryService.FileExists(filepath, checkEncryptedVersion: true))
            {
                return null;
            }

            filepath = _directoryService.FindEncryptedFilePath(filepath);
            DecryptionDataCollectionEntity entity = _serializer.DeserializeFromFile(filepath, directoryService: _directoryService);
            // The folder of the resolved file path becomes the protocol data directory, so the
            // entity paths are combined with that folder.
            return new DecryptionDataProvider(entity, Path.GetDirectoryName(filepath));
        }
    }
}
