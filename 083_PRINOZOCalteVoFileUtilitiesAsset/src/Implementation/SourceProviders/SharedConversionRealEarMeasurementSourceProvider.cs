using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{

    /// <summary>
    /// Service for retrieving rem binary paths from Shared Conversion PackageInfo.json files
    /// </summary>
    /// <remarks>
    /// This accepts normal paths for rem binaries with the default rei names output to the destination
    /// </remarks>
    public class SharedConversionRealEarMeasurementSourceProvider
    {
        /// <summary>
        /// Used only for the existence check and file-name extraction in AddResult.
        /// </summary>
        private readonly IDirectoryService _directoryService;

        /// <summary>
        /// Exposed through Results as the same list, so callers see and can change entries
        /// directly.
        /// </summary>
        private readonly List<IFirmwareConversionResult> _results;

        /// <summary>
        /// Collection of results added to via <see cref="AddResult"/>
        /// </summary>
        public List<IFirmwareConversionResult> Results { get { return _results; } }

        /// <summary>
        /// Initializes a file retrieval service for REM files
        /// </summary>
        /// <param name="directoryService">Service for walking and reading files for deserialization</param>
        public SharedConversionRealEarMeasurementSourceProvider(IDirectoryService directoryService = null)
        {
            _results = new List<IFirmwareConversionResult>();
            _directoryService = directoryService ?? DirectoryService.Common;
        }

        /// <summary>
        /// Adds a firmware conversion result to <see cref="Results"/>, which includes:
        /// <list type="bullet">
        /// <item>Version of the source file</item>
        /// <item>The full path of the source file</item>
        /// <item>The default root filename expected within Piccolo, which, if not existing, will be created from the source path upon application of changes.</item>
        /// </list>
        /// </summary>
        /// <param name="source">API source description for adding to the conversion results</param>
        public void AddResult(IFirmwareConversionSource source)
        {
            // can be any of the source files, no different we just want filename
            var sourcePath = source.SourcePaths.First();
            // Missing files are skipped silently, so Results can hold fewer entries than AddResult
            // calls.
            if (!_directoryService.FileExists(sourcePath))
            {
                return;
            }
            var originalFilename = _directoryService.GetFilename(sourcePath);

            // The generic init file name would make files from different versions overwrite each
            // other, so the version is built into the name.
            if (originalFilename.Equals("reminit.o", StringComparison.OrdinalIgnoreCase))
            {
                // Invariant culture keeps the name the same on every machine, giving
                // "REMInit.<version>.o" from the version's ToString.
                originalFilename = String.Format(CultureInfo.InvariantCulture, "REMInit.{0}.o", source.Version);
            }

            // No duplicate check; adding the same source twice gives two results.
            _results.Add(new FirmwareConversionResult(source.Version, sourcePath, originalFilename));
        }
    }
}
