/*
 * Loads the firmware metadata for a firmware configuration version from a file. A file path
 * provider picks the file, either by exact version or by best earlier match. An ISerializer then
 * reads it through the directory service and application cache, and the result is deep-cloned. The
 * string and ICommonDataPath constructors build a
 * DefaultFirmwareConfigurationVersionMappingProvider over a directory and chain to the main
 * constructor. The main constructor fills each omitted dependency with a shared Common instance,
 * an encrypted GPB serializer, or a FirmwareMetadataFilePathProvider over the mapping provider.
 */
using System;
using System.IO;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareVersioning;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public class DefaultFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        private readonly IDirectoryService _directoryService;
        private readonly IApplicationCache _applicationCache;
        private readonly ISerializer<FirmwareMetadata> _metadataSerializer;
        private readonly IFirmwareMetadataFilePathProvider _firmwareMetadataFilePathProvider;

        #region Constructors
        public DefaultFirmwareMetadataProvider( IFirmwareConfigurationVersionMappingProvider firmwareConfigurationVersionMappingProvider,
                                                IApplicationCache applicationCacheOverride = null, ISerializer<FirmwareMetadata> metadataSerializer = null, IDirectoryService directoryService = null,
                                                IFirmwareMetadataFilePathProvider firmwareMetadataFilePathProvider = null )
        {
            // The mapping provider is checked even when a path provider is passed in, because it
            // is needed to build the default path provider.
            firmwareConfigurationVersionMappingProvider.ThrowIfNull( nameof( firmwareConfigurationVersionMappingProvider ));
            
            _directoryService = directoryService ?? DirectoryService.Common;
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _metadataSerializer = metadataSerializer ?? FirmwareMetadataSerializer.CreateForEncryptedGpbSerialization( Logger.Common().BindCategory( typeof( DefaultFirmwareMetadataProvider ) ) );
            _firmwareMetadataFilePathProvider = firmwareMetadataFilePathProvider ?? new FirmwareMetadataFilePathProvider( firmwareConfigurationVersionMappingProvider );
        }

        /// <summary>
        /// Metadata files are looked up directly in firmwareMappingDirectory; the mapping
        /// provider's default of not searching subdirectories applies.
        /// </summary>
        public DefaultFirmwareMetadataProvider( string firmwareMappingDirectory, IApplicationCache applicationCacheOverride = null, ISerializer<FirmwareMetadata> metadataSerializer = null, IDirectoryService directoryService = null )
            : this( new DefaultFirmwareConfigurationVersionMappingProvider( firmwareMappingDirectory, directoryService: directoryService ), applicationCacheOverride, metadataSerializer, directoryService )
        {
        }

        /// <summary>
        /// The metadata directory is the common data path joined with the name of the firmware
        /// metadata data unit definition.
        /// </summary>
        public DefaultFirmwareMetadataProvider( ICommonDataPath commonDataPath, IApplicationCache applicationCacheOverride = null, ISerializer<FirmwareMetadata> metadataSerializer = null, IDirectoryService directoryService = null )
            : this( new DefaultFirmwareConfigurationVersionMappingProvider( Path.Combine( commonDataPath.GetCommonDataPath(), FirmwareMetadataDataUnitDefinition.Common.Name ), directoryService: directoryService ), applicationCacheOverride, metadataSerializer, directoryService )
        {
        }

        #endregion Constructors

        #region IFirmwareMetadataProvider implementation
        public FirmwareMetadata GetFirmwareMetadata( FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger )
        {
            // With the default path provider, an ArgumentException (no compatible version) or an
            // InvalidOperationException (no metadata files at all) from here propagates to the
            // caller.
            string filePath = _firmwareMetadataFilePathProvider.GetOrCreateFirmwareMetadataFilePath( firmwareConfig, logger );
            logger.Info( FormattableString.Invariant( $"Loading firmware metadata for {firmwareConfig} from {filePath}." ) );
            // The deserialized object is cloned, so callers that mutate the result, such as
            // BlockOnlyFirmwareMetadataProvider, work on their own copy rather than on what the
            // serializer returned.
            return _metadataSerializer.DeserializeFromFile<FirmwareConfigurationVersion, FirmwareMetadata>( filePath, firmwareConfig, "FirmwareMetadata", 2, _directoryService, _applicationCache ).DeepClone();
        }
        #endregion
    }
}
