/*
 * Maps firmware configuration versions to metadata files in one directory by file name, where
 * underscores in the name stand for the dots of the version text. The listing method parses every
 * matching file name into a version and returns the mappings sorted. The single-version lookup
 * builds the expected "<version>.md" name directly and checks that it exists. All file system
 * access goes through the IDirectoryService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.FirmwareVersioning
{
    public class DefaultFirmwareConfigurationVersionMappingProvider : IFirmwareConfigurationVersionMappingProvider
    {
        private readonly string _path;
        private readonly bool _searchSubdirectories;

        private IDirectoryService DirectoryServiceCache
        {
            get;
        }

        /// <summary>
        /// Both null and an empty path throw ArgumentNullException; the default "." is the current
        /// directory.
        /// </summary>
        public DefaultFirmwareConfigurationVersionMappingProvider( string path = ".", bool searchSubdirectories = false, IDirectoryService directoryService = null )
        {
            if ( string.IsNullOrEmpty( path ) )
                throw new ArgumentNullException(nameof( path ));
            
            _path = path;
            _searchSubdirectories = searchSubdirectories;
            DirectoryServiceCache = directoryService ?? DirectoryService.Common;
        }

        public IEnumerable<FirmwareConfigurationVersionMapping > GetFirmwareConfigurationVersionMappingsAscending (string filePattern = "*_*_*_*_*.*")
        {
            // The SortedSet orders by the mapping's CompareTo, version then ordinal file name.
            // Files with the same version but different names (for example different extensions)
            // are both kept, ordered by name.
            var mappings = new SortedSet<FirmwareConfigurationVersionMapping> ();

            foreach ( string file in DirectoryServiceCache.GetFiles( _path, filePattern, _searchSubdirectories ) )
            {
                string filename = Path.GetFileNameWithoutExtension( file );
                // A file "a_b_c_d_e.md" becomes "a.b.c.d.e" before TryParse; names that do not
                // parse are skipped without error, and only the last extension is removed.
                if ( filename != null && FirmwareConfigurationVersion.TryParse( filename.Replace( '_', '.' ), out FirmwareConfigurationVersion parsedVersion ) )
                {
                    mappings.Add( new FirmwareConfigurationVersionMapping( parsedVersion, file ) );
                }
            }
            // An empty result is turned into an exception rather than returned.
            if ( !mappings.Any() )
                throw new InvalidOperationException( string.Format( CultureInfo.InvariantCulture, "No firmware metadata files were found in {0} matching the pattern {1}", _path, filePattern ) );

            return mappings;
        }

        public FirmwareConfigurationVersionMapping GetFirmwareConfigurationVersionMapping( FirmwareConfigurationVersion firmwareConfigurationVersion )
        {
            // The exact lookup looks only in the top directory for a ".md" file, regardless of the
            // search pattern or the subdirectory flag used by the listing method.
            string versionString = firmwareConfigurationVersion.ToString().Replace( '.', '_' );
            string path = FindFirmwareMetaDataFile( versionString );
            // An empty path from the lookup means no file, reported as null so
            // FirmwareMetadataFilePathProvider falls back to the nearest version.
            return path != string.Empty ? new FirmwareConfigurationVersionMapping( firmwareConfigurationVersion, path ) : null;
        }

        private string FindFirmwareMetaDataFile( string baseFileName )
        {
            string path = Path.Combine( _path, baseFileName + ".md" );
            if ( !DirectoryServiceCache.FileExists( path ) )
            {
                return string.Empty;
            }
            return path;
        }
    }
}
