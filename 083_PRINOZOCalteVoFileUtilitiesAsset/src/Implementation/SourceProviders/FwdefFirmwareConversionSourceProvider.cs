using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    /// <summary>
    /// Service for retrieving firmware definition paths from .fwdef files
    /// </summary>
    public class FwdefFirmwareConversionSourceProvider : IFirmwareDefinitionSourceProvider
    {
        private readonly IDirectoryService _directoryService;

        /// <summary>
        /// Specifies the SupportedSourceFormat this provider supports
        /// </summary>
        public SupportedSourceFormat SourceFormat => SupportedSourceFormat.Fwdef;

        /// <summary>
        /// Initializes a provider with the default services
        /// </summary>
        public FwdefFirmwareConversionSourceProvider()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a provider with the specified directory service (primarily for testing)
        /// </summary>
        public FwdefFirmwareConversionSourceProvider(IDirectoryService directoryService)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
        }

        /// <summary>
        /// Uses the provided paths to locate any .fwdef files that exist and serializes them to <see cref="IFirmwareConversionSource">conversion sources</see>
        /// </summary>
        /// <param name="inputPaths">Paths (either directories or not) used for searching for .fwdef files</param>
        /// <returns>Sources for firmware conversion of contents within the file path</returns>
        public IEnumerable<IFirmwareConversionSource> Search(IEnumerable<string> inputPaths)
        {
            // Starts at -1 so the pre-increment gives the first file index 0, the second 1, and so
            // on.
            int index = -1;
            foreach (var fwdefPath in _directoryService.EnumerateFilesWithExtension(inputPaths, ".fwdef"))
            {
                // The version is unavailable for fwdefs; however it's needed for firmware conversion
                // The identity and index only need to be unique to differentiate another different source file, so
                // we incrementally increase the index to satisfy the conversion step. (Services using the versions
                // can then supplement with the actual version during post-processing)
                var version = new FirmwareConfigurationVersion(0, 0, 0, 0, ++index);
                // The iterator is lazy, so indices restart at 0 on every enumeration and follow
                // the directory service's file order.
                yield return new FirmwareConversionSource(version, new[] { fwdefPath });
            }
        }
    }
}
