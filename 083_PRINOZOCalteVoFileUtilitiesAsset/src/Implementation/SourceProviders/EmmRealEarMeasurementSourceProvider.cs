using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{

    /// <summary>
    /// Service for retrieving rem binary paths from .emm files
    /// </summary>
    public class EmmRealEarMeasurementSourceProvider : EmmFirmwareConversionSourceProviderBase, IAddOutputFilename
    {
        /// <summary>
        /// Initializes a file retrieval service for REM files within an EMM file
        /// </summary>
        /// <param name="directoryService">Service for walking and reading files</param>
        /// <param name="serializer">Service for deserializing input EMM files</param>
        public EmmRealEarMeasurementSourceProvider(
            IDirectoryService directoryService = null,
            ISerializer<LegacyEmmFirmwareConfigurationsEntity> serializer = null)
            : base(directoryService, serializer)
        {
        }

        /// <summary>
        /// Locates the REM file paths specified within an EMM configuration
        /// </summary>
        protected override IEnumerable<string> GetSourceFilesFromConfigElement(
            FirmwareConfigurationVersion version,
            LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity configuration,
            string parentFolder)
        {
            // Unlike the fwdef provider, these paths are combined without any existence or
            // extension check.
            var sourceFiles = new List<string>();

            // The null-conditional on configuration is defensive; the base class passes elements
            // from the deserialized array.
            if (configuration?.RemDataManager?.Firmware != null)
            {
                sourceFiles.Add(Path.Combine(parentFolder, configuration.RemDataManager.Firmware));
            }
            if (configuration?.AdvancedRemDataManager?.Firmware != null)
            {
                sourceFiles.Add(Path.Combine(parentFolder, configuration.AdvancedRemDataManager.Firmware));
            }

            return sourceFiles;
        }

        /// <summary>
        /// Adds the output filename to the <see cref="IFirmwareConversionResult"/> (info used for rename and identification of result)
        /// </summary>
        public IEnumerable<IFirmwareConversionResult> AttachOutputFilename(IEnumerable<IFirmwareConversionSource> sources)
        {
            // Flattens every source into one result per path; the output name is the bare file
            // name, e.g. "C:\x\rem.o" gives "rem.o".
            return sources
                .SelectMany(source => source.SourcePaths, (source, path) => new { source, path })
                .Select(a => new { a.source, a.path, info = new FileInfo(a.path) })
                .Select(a => new FirmwareConversionResult(a.source.Version, a.path, a.info.Name));
        }
    }
}
