/*
 * Writes logical firmware metadata to a .gpb file named after the firmware configuration version
 * string. The file sits in a subfolder of the output directory named by the logical firmware
 * metadata data unit definition. A process-wide lock object per output path keeps concurrent
 * callers from writing the same file at the same time. By default the serializer is the common
 * LogicalFirmwareMetadataSerializer wrapping a GPB serializer.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class LogicalFirmwareMetadataSerializer
    {
        /// <summary>
        /// Static, so it is shared by all instances. Keys are path strings compared exactly, so two
        /// spellings of the same file get separate locks, and entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> FileLocks = new ConcurrentDictionary<string, object>();

        private readonly IDirectoryService _directoryService;
        private readonly ICategorizedLogger _logger;
        private readonly ISerializer<LogicalFirmwareMetadata> _serializer;

        public LogicalFirmwareMetadataSerializer(
            ICategorizedLogger logger = null, 
            IDirectoryService directoryService = null, 
            ISerializer<LogicalFirmwareMetadata> serializer = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _logger = logger ?? Logger.Common().BindCategory(typeof(LogicalFirmwareMetadataSerializer));
            _serializer = serializer ?? new PRINOZO.Common.Parameters.FirmwareMetadataProvider.LogicalFirmwareMetadataSerializer(new GpbSerializer<LogicalFirmwareMetadata>(), _logger);
        }
        
        public void Serialize(string outputDirectory, LogicalFirmwareMetadata metadata, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            string outPath = GetFileName(firmwareConfigurationVersion, outputDirectory);

            // On a hit, GetOrAdd returns the stored object and discards the new one. Every caller
            // for the same path therefore locks the same object.
            lock (FileLocks.GetOrAdd(outPath, new object()))
            {
                _serializer.SerializeToFile(metadata, outPath, _directoryService);
            }

            _logger.Info("Output file: {0}", outPath);
        }

        private string GetFileName(FirmwareConfigurationVersion version, string outputDirectory)
        {
            // For example, output directory "out" and version "1.2" give out, then the data unit
            // name, then "1.2.gpb".
            string outputPath = Path.Combine(
                outputDirectory,
                LogicalFirmwareMetadataDataUnitDefinition.Common.Name,
                FormattableString.Invariant($"{version.String}.gpb"));

            var info = new FileInfo(outputPath);
            var fileName = new StringBuilder(Path.GetFileNameWithoutExtension(info.Name));
            // Cuts the path back to its directory part, keeping the trailing separator. The return
            // line rebuilds the same path from that part, the name "1.2" and the extension ".gpb".
            outputPath = outputPath.Substring(0, outputPath.Length - info.Name.Length);
            
            // Creates the folder before the serializer writes into it. Directory is null only for
            // a root path, in which case null is passed.
            this._directoryService.EnsureDirectoryExists(info.Directory?.FullName);

            return outputPath + fileName + info.Extension;
        }
    }
}
