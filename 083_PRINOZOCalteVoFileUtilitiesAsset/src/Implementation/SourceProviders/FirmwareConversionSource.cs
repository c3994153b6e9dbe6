using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    /// <summary>
    /// Represents a container of file locations that can be attempted to be converted by the firmware conversion utility
    /// </summary>
    public class FirmwareConversionSource : IFirmwareConversionSource
    {
        /// <summary>
        /// Initializes a source with the specified files for the provided <see cref="FirmwareConfigurationVersion"/>
        /// (not all sources will have <see cref="FirmwareConfigurationVersion"/>, such as sources derived
        /// from shaw xml, so an empty version should be inserted)
        /// </summary>
        /// <param name="version">The <see cref="FirmwareConfigurationVersion"/> that can be derived from the source
        /// or an empty version if not</param>
        /// <param name="filePaths">The filepaths that contain the <paramref name="version"/> information</param>
        public FirmwareConversionSource(FirmwareConfigurationVersion version, IEnumerable<string> filePaths)
        {
            // filePaths is stored without copying, so a lazy sequence is evaluated again each time
            // SourcePaths is enumerated.
            Version = version;
            // Callers in the EMM providers pass a fresh List, so those sources hold a fixed list.
            SourcePaths = filePaths;
        }

        /// <summary>
        /// Uniquely defines the firmware from the source file(s)
        /// </summary>
        public FirmwareConfigurationVersion Version { get; }

        /// <summary>
        /// Specifies file locations that should be used for firmware conversion
        /// </summary>
        public IEnumerable<string> SourcePaths { get; }
    }
}
