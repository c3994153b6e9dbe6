/*
 * Pairs a firmware configuration version with its metadata file name and orders pairs by version,
 * then by file name. The parameterless constructor and the string property let the version be set
 * from its text form.
 */
using System;
using FirmwareConfigurationVersion = PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion;

namespace PRINOZO.Common.Parameters.FirmwareVersioning
{
    public class FirmwareConfigurationVersionMapping : IComparable<FirmwareConfigurationVersionMapping>
    {
        /// <summary>
        /// On an instance made by the parameterless constructor the getter fails until the version
        /// has been set.
        /// </summary>
        public string FirmwareConfigurationVersionString
        {
            get => FirmwareConfigurationVersion.ToString();
            set => FirmwareConfigurationVersion = PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion.Parse( value );
        }

        public FirmwareConfigurationVersion FirmwareConfigurationVersion
        {
            get;
            private set;
        }

        public string FirmwareMetadataFilename
        {
            get;
            set;
        }

        public FirmwareConfigurationVersionMapping()
        {
        }

        /// <summary>
        /// Both values are required; an empty file name throws ArgumentNullException like a null
        /// one.
        /// </summary>
        public FirmwareConfigurationVersionMapping( FirmwareConfigurationVersion firmwareConfigVersion, string firmwareMetadataFilename )
        {
            if ( firmwareConfigVersion == null )
                throw new ArgumentNullException(nameof( firmwareConfigVersion ));

            if ( string.IsNullOrEmpty( firmwareMetadataFilename ) )
                throw new ArgumentNullException(nameof(firmwareMetadataFilename));

            FirmwareConfigurationVersion = firmwareConfigVersion;
            FirmwareMetadataFilename = firmwareMetadataFilename;
        }

        /// <summary>
        /// Ties on version fall back to ordinal file name comparison, so two distinct files never
        /// compare equal and both survive in a SortedSet.
        /// </summary>
        public int CompareTo ( FirmwareConfigurationVersionMapping other )
        {
            int result = FirmwareConfigurationVersion.CompareTo( other.FirmwareConfigurationVersion );
            return result != 0 ? result : string.Compare( FirmwareMetadataFilename, other.FirmwareMetadataFilename, StringComparison.Ordinal );
        }
    }
}
