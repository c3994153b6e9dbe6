using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    /// <summary>
    /// Forms the base for using EMM field fitting data as a source for firmware conversion
    /// and its derivatives
    /// </summary>
    public abstract class EmmFirmwareConversionSourceProviderBase
    {
        /// <summary>
        /// Only used to turn each EMM file stream into a configurations entity; every EMM file read
        /// by this provider goes through this one instance.
        /// </summary>
        private readonly ISerializer<LegacyEmmFirmwareConfigurationsEntity> _serializer;

        /// <summary>
        /// Initializes a firmware conversion source provider
        /// </summary>
        /// <param name="directoryService">Optional service for traversing the user file system</param>
        /// <param name="serializer">Optional serializer for deserializing the user data</param>
        protected EmmFirmwareConversionSourceProviderBase(
            IDirectoryService directoryService = null,
            ISerializer<LegacyEmmFirmwareConfigurationsEntity> serializer = null)
        {
            // Falls back to XML deserialization when no serializer is injected, so derived
            // providers can pass null for default behaviour.
            _serializer = serializer ??
                          new XmlSerializer<LegacyEmmFirmwareConfigurationsEntity>();

            // All file access in this class and its subclasses goes through DirService, which lets
            // tests substitute the file system.
            DirService = directoryService ?? DirectoryService.Common;
        }

        /// <summary>
        /// Reads the contents of an EMM file for firmware conversion sources
        /// </summary>
        /// <param name="emmFilepaths">The filepaths for the source EMM files</param>
        /// <returns>Firmware conversion sources from the EMM file contents</returns>
        public IEnumerable<IFirmwareConversionSource> GetFirmwareConversionSources(IEnumerable<string> emmFilepaths) =>
            emmFilepaths
                .Select(emmFilePath =>
                    new
                    {
                        emmFilePath,
                        emmFile = DeserializeEmmFile(emmFilePath)
                    })
                .Select(a =>
                    new
                    {
                        a.emmFilePath,
                        a.emmFile,
                        parentFolder = Path.GetDirectoryName(a.emmFilePath)
                    })
                .SelectMany(a =>
                    a.emmFile.FirmwareConfiguration,
                    (a, configuration) =>
                        new
                        {
                            a.emmFilePath,
                            a.emmFile,
                            a.parentFolder,
                            configuration
                        })
                .Select(a =>
                    new
                    {
                        a.emmFilePath,
                        a.emmFile,
                        a.parentFolder,
                        a.configuration,
                        version = GetVersionFromConfigElement(a.configuration)
                    })
                .Select(a =>
                    new
                    {
                        a.emmFilePath,
                        a.emmFile,
                        a.parentFolder,
                        a.configuration,
                        a.version,
                        innerFiles = GetSourceFilesFromConfigElement(a.version, a.configuration, a.parentFolder)
                    })
                .Select(a => new FirmwareConversionSource(a.version, a.innerFiles));

        /// <summary>
        /// Extracts a <see cref="FirmwareConfigurationVersion"/> from the <paramref name="configuration"/>
        /// </summary>
        private static FirmwareConfigurationVersion GetVersionFromConfigElement(
            LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity configuration) =>
            new FirmwareConfigurationVersion(
                configuration.PlatformId,
                configuration.PlatformVersion,
                configuration.FirmwareId,
                configuration.FittingBreakingVersion,
                configuration.FittingCompatibleVersion);

        /// <summary>
        /// Prepares the list of files that can be extracted from the <paramref name="configuration"/>
        /// </summary>
        protected abstract IEnumerable<string> GetSourceFilesFromConfigElement(
            FirmwareConfigurationVersion version,
            LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity configuration,
            string parentFolder);

        /// <summary>
        /// Gets the directory service to use for traversing the file system
        /// </summary>
        protected IDirectoryService DirService { get; }

        /// <summary>
        /// Deserializes the provided file path, falling back to an empty entity if no configurations could be read.
        /// </summary>
        /// <param name="emmFilePath">Path of the EMM file to read</param>
        private LegacyEmmFirmwareConfigurationsEntity DeserializeEmmFile(string emmFilePath)
        {
            // The stream is disposed before the entity is returned, so the serializer must finish
            // reading eagerly inside this block.
            using (var emmFileStream = DirService.OpenReadFile(emmFilePath))
            {
                // The query in GetFirmwareConversionSources is lazy, so this read happens only
                // when the result is enumerated, and runs again on each enumeration.
                var emmEntity = _serializer.Deserialize(emmFileStream);
                // Covers both a null entity and a missing configuration list; without it the
                // SelectMany over FirmwareConfiguration would throw.
                if (emmEntity?.FirmwareConfiguration == null)
                {
                    // An empty array makes an unreadable or empty EMM file yield no sources
                    // instead of failing the whole search.
                    emmEntity = new LegacyEmmFirmwareConfigurationsEntity
                    {
                        FirmwareConfiguration = new LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity[0]
                    };
                }

                // Always non-null with a non-null FirmwareConfiguration array, which the caller
                // relies on.
                return emmEntity;
            }
        }
    }
}
