using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    /// <summary>
    /// Service for retrieving firmware definition paths from .emm files
    /// </summary>
    public class EmmFwdefFirmwareConversionSourceProvider : EmmFirmwareConversionSourceProviderBase, IFirmwareDefinitionSourceProvider
    {
        /// <summary>
        /// Specifies the SupportedSourceFormat this provider supports
        /// </summary>
        public SupportedSourceFormat SourceFormat => SupportedSourceFormat.Emm;

        /// <summary>
        /// Initializes a provider with defaults
        /// </summary>
        public EmmFwdefFirmwareConversionSourceProvider()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a provider with the specified directory service and serializer (primarily for testing)
        /// </summary>
        public EmmFwdefFirmwareConversionSourceProvider(IDirectoryService directoryService, ISerializer<LegacyEmmFirmwareConfigurationsEntity> serializer)
            : base(directoryService, serializer)
        {
        }

        /// <summary>
        /// Uses the provided paths to locate any .emm files that exist and serializes them to <see cref="IFirmwareConversionSource">conversion sources</see>
        /// </summary>
        /// <param name="inputPaths">Paths (either directories or not) used for searching for .emm files</param>
        /// <returns>Sources for firmware conversion of contents within the file path</returns>
        public IEnumerable<IFirmwareConversionSource> Search(IEnumerable<string> inputPaths)
        {
            // Each .emm file may hold several configurations, and each one becomes its own
            // conversion source.
            return GetFirmwareConversionSources(DirService.EnumerateFilesWithExtension(inputPaths, ".emm"));
        }

        /// <summary>
        /// Prepares the source data for firmware conversion by looking at the assigned .fwdef files within the .emm file
        /// and supplementing them with any missing information by inferring from the rest of the directory.
        /// </summary>
        /// <param name="version">Version of the firmware being fit via the provided emm</param>
        /// <param name="configuration">Configuration of the emm file containing the file name listings</param>
        /// <param name="parentFolder">Parent folder for the EMM file - used for looking for other inferred fwdef files</param>
        /// <returns>List of fwdef file paths for the EMM configuration</returns>
        protected override IEnumerable<string> GetSourceFilesFromConfigElement(
            FirmwareConfigurationVersion version,
            LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity configuration,
            string parentFolder)
        {
            // Order follows the calls below, so explicit entries come first and inferred
            // soundspace files follow.
            var sources = new List<string>();

            // Each AddIfValid call is skipped when the section is absent or its file does not end
            // in .fwdef, so missing sections add nothing.
            AddIfValid(sources, parentFolder, configuration.ParameterDefinitions?.File);
            AddIfValid(sources, parentFolder, configuration.SubjectiveSpaceDefinitions?.File);
            AddIfValid(sources, parentFolder, configuration.ParameterPrivateDefinitions?.File);
            AddIfValid(sources, parentFolder, configuration.WirelessParameterDefinitions?.File);
            AddIfValid(sources, parentFolder, configuration.RemDataManager?.FirmwareDefinition);
            AddIfValid(sources, parentFolder, configuration.AdvancedRemDataManager?.FirmwareDefinition);
            AddIfValid(sources, parentFolder, configuration.MaxStableGainCalculations?.FirmwareDefinition);

            // A fallback soundspace definition is inferred only when the configuration names none
            // of its own, which avoids adding the file twice.
            if (configuration.SubjectiveSpaceDefinitions == null)
            {
                if (SupportsSoundspace(version))
                {
                    // The path is not checked for existence here; FindFile returns the plain path
                    // when neither it nor the .enc file exists.
                    sources.Add(FindFile(parentFolder, "Galteto1_Etna1_0_0_SubjectiveSpace.fwdef"));
                }
            }

            // Added whenever the version matches, whatever the configuration lists, so a duplicate
            // is possible if the EMM also names this file.
            if (SupportsTinnitusSoundspace(version))
            {
                sources.Add(FindFile(parentFolder, "Galteto1_Etna11_0_0_SPTT.fwdef"));
            }

            return sources;
        }

        /// <summary>
        /// The extension check ignores case, so "A.FWDEF" is accepted the same as "a.fwdef".
        /// </summary>
        private void AddIfValid(List<string> sources, string parentFolder, string file)
        {
            // Entries that are not .fwdef, such as binaries under the REM managers, are left to
            // other providers.
            if (file != null &&
                file.EndsWith(".fwdef", System.StringComparison.OrdinalIgnoreCase))
            {
                sources.Add(FindFile(parentFolder, file));
            }
        }

        /// <summary>
        /// Tests whether the provided firmware version supports subjective space sources
        /// </summary>
        private static bool SupportsSoundspace(FirmwareConfigurationVersion version) =>
            version.FirmwarePlatform != FirmwarePlatform.Raider && // Raiders use pod platform
            (version.PlatformID != 5 || version.PlatformVersion != 1 || version.FirmwareID >= 3);

        /// <summary>
        /// Tests whether the provided firmware version supports tinnitus soundspace sources
        /// </summary>
        private static bool SupportsTinnitusSoundspace(FirmwareConfigurationVersion version) =>
            (version.PlatformID == 5 && version.PlatformVersion == 1 && version.FirmwareID == 11) ||
            (version.PlatformID == 6 && version.PlatformVersion == 2 && version.FirmwareID == 21);

        /// <summary>
        /// Validates the input file is an encrypted file, and, if so, it locates the encrypted source of the file to retrieve
        /// </summary>
        /// <param name="parentFolder">Path to the fallback folder if not specified (relative)</param>
        /// <param name="file">File specified in the EMM config</param>
        /// <returns>The path to the file that should actually be read (if a .enc version exists and the normal file does not, it's the .enc path)</returns>
        private string FindFile(string parentFolder, string file)
        {
            // A rooted file value makes Path.Combine drop parentFolder and use the file path as
            // is.
            var actualSource = Path.Combine(parentFolder, file);
            var encryptedSource = actualSource + ".enc";

            // The plain file wins whenever it exists; the .enc path is used only when the plain
            // file is missing and the encrypted one is present.
            if (DirService.FileExists(actualSource) || !DirService.FileExists(encryptedSource))
            {
                return actualSource;
            }

            return encryptedSource;
        }
    }
}
