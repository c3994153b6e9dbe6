/*
 * Writes FirmwareMetadata to one .gpb file per firmware configuration version under a
 * FirmwareMetadata subfolder. Writes to the same path are serialized through a static lock table.
 * By default a FirmwareMetadataSerializer wrapping a GpbSerializer does the encoding.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class FirmwareDefinitionSerializer
    {
        /// <summary>
        /// Shared by all instances and keyed by the exact filename string. Two different spellings
        /// of one path would get separate locks. Entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> FileLocks = new ConcurrentDictionary<string, object>();
        private readonly ICategorizedLogger _logger;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<FirmwareMetadata> _serializer;

        public FirmwareDefinitionSerializer(
            ICategorizedLogger logger = null,
            IDirectoryService directoryService = null,
            ISerializer<FirmwareMetadata> serializer = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _logger = logger ?? Logger.Common().BindCategory(typeof(FirmwareDefinitionSerializer));

            _serializer = serializer ?? new FirmwareMetadataSerializer(new GpbSerializer<FirmwareMetadata>(), _logger);
        }

        public void Serialize(
            string outputDirectory,
            FirmwareMetadata metadata,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            string filename = GetFileName(firmwareConfigurationVersion, outputDirectory);
            // Only the write is under the lock; logging happens after it is released.
            lock (FileLocks.GetOrAdd(filename, new object()))
            {
                _serializer.SerializeToFile(metadata, filename);
            }

            _logger.Info("Output file: {0}", filename);
        }

        private string GetFileName(FirmwareConfigurationVersion version, string outputDirectory)
        {
            // Example: version string "1.2.3" with output directory "out" gives
            // out/FirmwareMetadata/1_2_3.gpb.
            string filename = Path.Combine(outputDirectory, "FirmwareMetadata", $"{version.String.Replace(".", "_")}.gpb");
            FileInfo file = new FileInfo(filename);
            var newFilename = new StringBuilder(Path.GetFileNameWithoutExtension(file.Name));
            // The path is cut back to its directory part and rebuilt from the extension-less name
            // plus the extension, which yields the same path that was combined above.
            filename = filename.Substring(0, filename.Length - file.Name.Length);
            // Creates the FirmwareMetadata folder so that the serializer can create the file.
            _directoryService.EnsureDirectoryExists(file.Directory?.FullName);
            return filename + newFilename + file.Extension;
        }
    }
}
