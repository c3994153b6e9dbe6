/*
 * Reads a preserved-data file through an injectable serializer, by default an encrypting YAXLib
 * serializer, and turns the entity into a PreservedData with no null lists.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData
{
    public class PreservedDataProvider : IPreservedDataProvider
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<PreservedDataEntity> _serializer;

        public PreservedDataProvider(
            ISerializer<PreservedDataEntity> serializer = null,
            IDirectoryService directoryService = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _serializer = serializer ?? new YaxSerializer<PreservedDataEntity>().WithEncryption();
        }

        public IPreservedData Load(string filePath)
        {
            // A missing file gives null instead of an exception, so callers must handle a null
            // result.
            if (!_directoryService.FileExists(filePath, true)) return null;

            filePath = _directoryService.FindEncryptedFilePath(filePath);
            
            var entity = _serializer.DeserializeFromFile(filePath, _directoryService);

            // Null lists from the file are replaced with empty ones, so consumers can enumerate
            // both lists without null checks.
            return new PreservedData
            {
                ExcludedMemoryBlocks = entity.ExcludedMemoryBlocks ?? new List<ExcludedMemoryBlockEntity>(),
                PreservedParameters = entity.PreservedParameters ?? new List<ParameterIdentifier>()
            };
        }
    }
}
