using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    /// <summary>
    /// Service for discovering and grouping shaw files for firmware conversion
    /// </summary>
    public class IdentityConversionSourceProvider : IFirmwareDefinitionSourceProvider
    {
        private readonly IDirectoryService _directoryService;

        /// <summary>
        /// Only files whose path ends in "Piccolo.xml", ignoring case, are taken; other .xml files
        /// are ignored.
        /// </summary>
        private const string FileExtension = ".xml";
        private const string FileName = "Piccolo";
        private const string FileNameWithExtension = FileName + FileExtension;

        /// <summary>
        /// Specifies the SupportedSourceFormat this provider supports
        /// </summary>
        public SupportedSourceFormat SourceFormat => SupportedSourceFormat.Shaw;

        /// <summary>
        /// Initializes an instance of the shaw format provider with the default services
        /// </summary>
        public IdentityConversionSourceProvider() : this(null)
        {
        }

        /// <summary>
        /// Initializes an instance of the shaw format provider with the specified directory service (for testing)
        /// </summary>
        /// <param name="directoryService">Directory walker to use for deriving shaw .xml locations</param>
        public IdentityConversionSourceProvider(IDirectoryService directoryService)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
        }

        /// <summary>
        /// Every shaw source shares the empty version, so sources from this provider cannot be told
        /// apart by version.
        /// </summary>
        private readonly Func<string, FirmwareConversionSource> _firmwareConversionSourceFactory = (path) =>
            new FirmwareConversionSource(FirmwareConfigurationVersion.Empty, new[] { path });

        /// <summary>
        /// Uses the provided paths to locate any .xml files that exist and serializes them to <see cref="IFirmwareConversionSource">conversion sources</see>
        /// </summary>
        /// <param name="inputPaths">Paths (either directories or not) used for searching for .xml files</param>
        /// <returns>Sources for firmware conversion of contents within the file path</returns>
        public IEnumerable<IFirmwareConversionSource> Search(IEnumerable<string> inputPaths)
        {
            // Unlike the other providers, input paths are not searched as directories; each path
            // must itself name the file.
            var filesToReturn = inputPaths
                .Where(path => path.EndsWith(FileNameWithExtension, StringComparison.OrdinalIgnoreCase))
                .Where(path => _directoryService.FileExists(path))
                .Select(filePath => _firmwareConversionSourceFactory(filePath));

            // Deferred; FileExists runs again each time the result is enumerated.
            return filesToReturn;
        }
    }
}
