/*
 * Holds a directory service and memory properties, and creates an FwiFileAdapter over them for
 * each set of file entities.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public class FwiFileAdapterFactory : IFwiFileAdapterFactory
    {
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _properties;
        private readonly IDirectoryService _directoryService;

        public FwiFileAdapterFactory(IDirectoryService directoryService, IDictionary<MemoryIdentifier, MemoryProperties> properties)
        {
            // Properties are checked when the factory is built, so an empty dictionary fails here
            // and not on the first CreateAdapter call.
            properties.ThrowIfNullOrEmpty(nameof(properties));
            _properties = properties;
            _directoryService = directoryService.ThrowIfNull(nameof(directoryService));
        }

        public IFwiFileAdapter CreateAdapter(IReadOnlyList<FwiFileEntity> fileEntities, string imageDefinitionDirectory, IReadOnlyImageConditions conditions)
        {
            // Each call returns a new adapter that renames target memories in the passed entities
            // during construction. The same properties dictionary is shared by every adapter.
            return new FwiFileAdapter(imageDefinitionDirectory, _directoryService, conditions, fileEntities, _properties);
        }
    }
}
