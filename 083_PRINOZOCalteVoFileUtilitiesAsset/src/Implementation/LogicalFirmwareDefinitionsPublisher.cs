/*
 * Converts logical parameter interface files into logical firmware metadata and writes each one to
 * a file in the output folder, named after its interface version. The batch Publish converts every
 * path without logging, while the single-path Publish rejects directories and logs the file it
 * wrote; both delegate to PublishInternal. Two further methods write an acoustic parameter data
 * unit under an Assets subfolder and a text file that holds the schema version.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters;
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.DataAccess.DataUnits;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class LogicalFirmwareDefinitionsPublisher : ILogicalParameterFirmwareDefinitionsPublisher
    {
        private readonly ILogicalParameterFirmwareMetadataConverter _logicalFirmwareFileConverter;
        private readonly ISerializer<LogicalFirmwareMetadata> _firmwareMetadataSerializer;
        private readonly IDirectoryService _directoryService;
        private readonly string _outputFileExtension;
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// All five dependencies are checked for null up front, and the extension for blank, so
        /// later calls use them without further checks.
        /// </summary>
        public LogicalFirmwareDefinitionsPublisher(
            ILogicalParameterFirmwareMetadataConverter fileConverter,
            ISerializer<LogicalFirmwareMetadata> serializer,
            IDirectoryService directoryService,
            string outputFileExtension,
            ICategorizedLogger categorizedLogger)
        {
            _logicalFirmwareFileConverter = fileConverter.ThrowIfNull(nameof(fileConverter));
            _firmwareMetadataSerializer = serializer.ThrowIfNull(nameof(serializer));
            _directoryService = directoryService.ThrowIfNull(nameof(directoryService));
            _outputFileExtension = outputFileExtension.ThrowIfNullOrWhiteSpace(nameof(outputFileExtension));
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
        }

        public void Publish(IEnumerable<string> firmwareReleasePaths, string outputDirectory)
        {
            outputDirectory.ThrowIfNullOrWhiteSpace(nameof(outputDirectory));
            // An empty path list throws here rather than writing nothing.
            firmwareReleasePaths.ThrowIfNullOrEmpty(nameof(firmwareReleasePaths));

            foreach (string path in firmwareReleasePaths)
            {
                PublishInternal(path, outputDirectory);
            }
        }

        public void Publish(string firmwareReleasePath, string outputDirectory)
        {
            outputDirectory.ThrowIfNullOrWhiteSpace(nameof(outputDirectory));
            firmwareReleasePath.ThrowIfNullOrWhiteSpace(nameof(firmwareReleasePath));

            // Only an existing directory is rejected; a path that does not exist at all goes on to
            // the converter.
            if (_directoryService.DirectoryExists(firmwareReleasePath))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The specified input path is a directory, but must be a file path (typically Interface.xml):{Environment.NewLine}{firmwareReleasePath}"));
            }

            string outputFilePath = PublishInternal(firmwareReleasePath, outputDirectory);
            _categorizedLogger.Info($"Generated firmware metadata file: {outputFilePath}");
        }

        private string PublishInternal(string firmwareReleasePath, string outputDirectory)
        {
            LogicalFirmwareMetadata metadata = _logicalFirmwareFileConverter.ToLogicalFirmwareDefinition(firmwareReleasePath);

            // The name comes from the converted metadata, not the input file name, so two inputs
            // with the same interface version target the same output path. Example: a version
            // whose string form is V, with extension "xml", gives "V.xml".
            string outputFilename = metadata.LogicalParameterInterfaceVersion.ToString();

            _directoryService.CreateDirectory(outputDirectory, false);
            // A dot is added here, so the extension is expected without one.
            string outputFilePath = Path.Combine(outputDirectory, outputFilename + "." + _outputFileExtension);
            _firmwareMetadataSerializer.SerializeToFile(metadata, outputFilePath, _directoryService);
            
            return outputFilePath;
        }

        /// <summary>
        /// Writes into outputDirectory/Assets rather than into outputDirectory itself.
        /// </summary>
        public void PublishDORMEREX2DependentAssets(String outputDirectory)
        {
            var assetsPath = Path.Combine(outputDirectory, "Assets");
            var pasoWriter = new PiccoloAcousticParameterWriter();
            pasoWriter.WriteDataUnit(assetsPath);
        }

        public void PublishSchemaVersionFile(String outputDirectory)
        {
            _directoryService.EnsureDirectoryExists(outputDirectory);
            var versionFileName = "FirmwareMetadataSchemaVersion.txt";
            var versionFilePath = Path.Combine(outputDirectory, versionFileName);
            IDataUnitDefinition dataUnitDefinition = LogicalFirmwareMetadataDataUnitDefinition.Common;
            // The content is Major.Minor plus a newline, for example 3 and 1 give "3.1";
            // File.WriteAllText replaces any earlier file.
            var versionFileContent = dataUnitDefinition.Major + "." + dataUnitDefinition.Minor + Environment.NewLine;
            File.WriteAllText(versionFilePath, versionFileContent);
        }
    }
}
