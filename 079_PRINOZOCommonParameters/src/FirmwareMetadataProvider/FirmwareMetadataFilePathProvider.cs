/*
 * Chooses the metadata file name for a firmware configuration version. It first asks the mapping
 * provider for an exact-version mapping. Otherwise it scans all mappings in ascending order for
 * the highest version not above the requested one and accepts it only if the requested version is
 * compatible with it. The fallback logs a warning, and finding no usable mapping throws an
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareVersioning;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public class FirmwareMetadataFilePathProvider : IFirmwareMetadataFilePathProvider
    {
        private readonly IFirmwareConfigurationVersionMappingProvider _firmwareConfigMappingProvider;

        public FirmwareMetadataFilePathProvider( IFirmwareConfigurationVersionMappingProvider configMappingProvider )
        {
            _firmwareConfigMappingProvider = configMappingProvider;
        }
        public string GetOrCreateFirmwareMetadataFilePath( FirmwareConfigurationVersion configuration, ICategorizedLogger logger )
        {
            FirmwareConfigurationVersionMapping configuratonMapping = _firmwareConfigMappingProvider.GetFirmwareConfigurationVersionMapping( configuration );
            if ( configuratonMapping == null )
            {
                // Reached only when no exact file exists; the default mapping provider throws
                // InvalidOperationException here if the directory holds no metadata files at all.
                configuratonMapping = GetLatestFirmwareMapping( _firmwareConfigMappingProvider.GetFirmwareConfigurationVersionMappingsAscending(), configuration, logger );
            }

            return configuratonMapping.FirmwareMetadataFilename;
        }

        private static FirmwareConfigurationVersionMapping GetLatestFirmwareMapping( IEnumerable<FirmwareConfigurationVersionMapping> sortedMappings, FirmwareConfigurationVersion firmwareConfigVersion, ICategorizedLogger logger )
        {
            // The PRINOZO-to-Aurora substitution happens only in this fallback, so an exact file
            // for a PRINOZO version is still used first.
            if ( firmwareConfigVersion?.PlatformID == ( byte )DeviceTypes.PRINOZO )         // Use Aurora metadata for PRINOZO board
            {
                firmwareConfigVersion = new FirmwareConfigurationVersion( (byte )DeviceTypes.Aurora, 1, 10, 2, 0 );
            }
            // Get latest firmware metadata version
            FirmwareConfigurationVersionMapping result = null;
            // Example: with mappings v1 < v2 < v4 and a request for v3 between v2 and v4, v1 then
            // v2 are kept as result, v4 compares greater and breaks, so v2 is the candidate. The
            // loop relies on ascending order, since the break stops at the first larger version.
            foreach ( FirmwareConfigurationVersionMapping mapping in sortedMappings )
            {
                int comparison = mapping.FirmwareConfigurationVersion.CompareTo( firmwareConfigVersion );
                // An exact match in the list returns at once, without the compatibility check or
                // warning.
                if ( comparison == 0 )
                    return mapping;

                if ( comparison > 0 )
                    break;

                result = mapping;
            }
            // If every mapping is above the requested version, result is still null here.
            // Otherwise the nearest lower version must pass IsCompatibleWith or it is dropped.
            if ( result?.FirmwareConfigurationVersion == null || !firmwareConfigVersion.IsCompatibleWith( result.FirmwareConfigurationVersion ) )
            {
                result = null;
            }

            if ( result == null )
                throw new ArgumentException( FormattableStringFactory.Create( "No firmware metadata file was found for the specified firmware configuration version: {0}.", firmwareConfigVersion ).ToString( CultureInfo.InvariantCulture ), nameof( firmwareConfigVersion ) );
                
            // When a PRINOZO version was requested, both this warning and the exception above show
            // the substituted Aurora version, not the caller's.
            logger.Warn( FormattableStringFactory.Create( "No exact match was found for firmware configuration {0}. Using {1} instead.", firmwareConfigVersion, result.FirmwareConfigurationVersion ).ToString( CultureInfo.InvariantCulture ) );
            return result;
        }
    }
}
