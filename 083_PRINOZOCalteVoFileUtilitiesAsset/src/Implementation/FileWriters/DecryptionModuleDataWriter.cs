/*
 * Turns each module listed in a folder's manifest.xml into a list of memory blocks and writes that
 * list as encrypted XML. The manifest is a list of entries, each with an input path and an output
 * folder. For each entry, the input file is parsed by the legacy firmware converter, the blocks
 * from all of its memory banks are flattened into one list, and the list is serialized under the
 * output path. A folder without a manifest produces nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class DecryptionModuleDataWriter
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<List<MemoryBlock>> _blockSerializer;
        private readonly ISerializer<List<DecryptionModuleDataFileEntity>> _manifestSerializer;

        public DecryptionModuleDataWriter(
            IDirectoryService directoryService = null,
            ISerializer<List<MemoryBlock>> blockSerializer = null,
            ISerializer<List<DecryptionModuleDataFileEntity>> manifestSerializer = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            // By default, blocks are written by a YAX serializer with encryption added, which
            // matches the ".xml.enc" file extension. The manifest serializer has no encryption by
            // default.
            _blockSerializer = blockSerializer ?? new YaxSerializer<List<MemoryBlock>>().WithEncryption();
            _manifestSerializer = manifestSerializer ?? new YaxSerializer<List<DecryptionModuleDataFileEntity>>();
        }

        public void ProcessDecryptionModuleMetadataInFolder(string modulesFolderPath, string outputPath)
        {
            var manifestPath = Path.Combine(modulesFolderPath, "manifest.xml");
            
            // A missing manifest ends the call silently rather than raising an error.
            if (!_directoryService.FileExists(manifestPath))
            {
                return;
            }

            // A single converter instance is reused for every manifest entry.
            var fileConverter = new LegacyFirmwareDefinitionConverter();
            var manifest = _manifestSerializer.DeserializeFromFile(manifestPath);

            foreach (var fileEntity in manifest)
            {
                var inputFile = Path.Combine(modulesFolderPath, fileEntity.InputPath);
                // Every input is converted as a single-file source with the fixed version string
                // "0.0.0.0.0", whatever the module is.
                var fileSource = new FirmwareConversionSource(FirmwareConfigurationVersion.Parse("0.0.0.0.0"), new[] {inputFile});

                // Blocks from all banks are merged into one list, in bank order and then block
                // order.
                var memoryBlocks = fileConverter
                    .CreateFirmwareMetadata(fileSource)
                    .MemoryBanks.SelectMany(b => b.MemoryBlocks).ToList();

                // For example, an input of "mods/a.bin" becomes "a.xml.enc". Two entries with the
                // same file name and output folder write to the same path, so the later entry
                // overwrites the earlier one.
                var fileName = Path.GetFileNameWithoutExtension(inputFile) + ".xml.enc";
                var blockOutputDirectory = Path.Combine(outputPath, fileEntity.OutputFolder);

                _directoryService.EnsureDirectoryExists(blockOutputDirectory);
                _blockSerializer.SerializeToFile(memoryBlocks, Path.Combine(blockOutputDirectory, fileName));
            }
        }
    }
}
