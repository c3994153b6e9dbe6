/*
 * Reads one or more legacy firmware definition files for the Emm format and turns each into
 * firmware metadata, decrypting paths that end in ".enc". It then merges memory banks that share a
 * name across those files. For each supported bank name, the first bank with a nonzero size
 * becomes the main bank. Blocks with new names from zero-size banks, or from other M2_Memory or
 * Radio_Group banks, are added to it, and its size grows to cover the furthest block end. A bank
 * left without blocks is dropped unless it is named PRAM, and the banks and their blocks come out
 * sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    public class EmmFirmwareDefinitionConverter : IFirmwareDefinitionConverter
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<LegacyFirmwareDefinitionEntity> _serializer;

        public EmmFirmwareDefinitionConverter()
            : this(null, null)
        {
        }

        public EmmFirmwareDefinitionConverter(IDirectoryService directoryService,
            ISerializer<LegacyFirmwareDefinitionEntity> serializer)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _serializer = serializer ?? new XmlSerializer<LegacyFirmwareDefinitionEntity>();
        }

        public bool IsCompatibleWithFormat(SupportedSourceFormat format)
        {
            return format == SupportedSourceFormat.Emm;
        }

        public FirmwareMetadata CreateFirmwareMetadata(IFirmwareConversionSource source)
        {
            // The query is deferred, so files are read and deserialized only when the foreach
            // below enumerates the groups. Banks from every file are grouped by name.
            var originalBanks = from m in source.SourcePaths.Select(path => new LegacyFirmwareDefinitionEntityWrapper(Deserialize(path)).ToFirmwareMetadata(source.Version))
                from b in m.MemoryBanks
                group b by b.Name;
            
            var banks = new List<MemoryBank>();

            foreach (var group in originalBanks.Where(g => LegacyFirmwareDefinitionEntityWrapper.IsSupportedMemoryBank(g.Key)))
            {
                // The main bank is the first bank with a nonzero size, in file order. A group in
                // which every bank has size 0 throws the exception below.
                var mainBank = group.FirstOrDefault(b => b.SizeInBytes != 0);

                if (mainBank == null)
                {
                    throw new InvalidOperationException(string.Format(
                        CultureInfo.InvariantCulture,
                        "Missing bank ({0}) in given .fwdef group. Check the following files: {1}",
                        group.Key,
                        string.Join(Environment.NewLine, source.SourcePaths)));
                }

                // Mutates mainBank in place, adding its blocks and setting its size.
                MergeMemoryBanks(mainBank, group);

                if (mainBank.MemoryBlocks.Any() || mainBank.Name == "PRAM")
                {
                    mainBank.MemoryBlocks = mainBank.MemoryBlocks.OrderBy(b => b.Name).ToList();
                    banks.Add(mainBank);
                }
            }

            return new FirmwareMetadata
            {
                MemoryBanks = banks.OrderBy(b => b.Name).ToList()
            };
        }

        private static void MergeMemoryBanks(MemoryBank mainBank, IGrouping<string, MemoryBank> grouping)
        {
            // IsHardCodedBank excludes the main bank by reference. Any other nonzero-size bank in
            // the group contributes nothing unless it is named M2_Memory or Radio_Group.
            foreach (var secondaryBank in grouping.Where(b => b.SizeInBytes == 0 || IsHardCodedBank(mainBank, b)))
            {
                // Contains checks the live list, so the first block with a given name wins. The
                // main bank's own blocks take precedence over any duplicates.
                foreach (var block in secondaryBank.MemoryBlocks.Where(block => !mainBank.MemoryBlocks.Select(b => b.Name).Contains(block.Name)))
                {
                    mainBank.MemoryBlocks.Add(block);
                }
            }

            // The size can only grow from its current value. Each block raises it to its end if
            // that end lies further out.
            foreach (var block in mainBank.MemoryBlocks.OrderBy(b => b.Offset))
            {
                mainBank.SizeInBytes = GetUpdatedSizeInBytes(mainBank, block);
            }
        }

        /// <summary>
        /// Returns the larger of the current size and the block end; word size 2, offset 10, 4
        /// words of 2 bytes gives 28. The comparison uses the current size alone.
        /// </summary>
        public static uint GetUpdatedSizeInBytes(MemoryBank parent, MemoryBlock block)
        {
            // The offset is scaled by the bank's word size, while the block length uses the
            // block's own bytes per word.
            var bankSize = (parent.WordSize * block.Offset) + (block.SizeInWords * block.BytesPerWord);
            if (parent.SizeInBytes >= bankSize)
            {
                return parent.SizeInBytes;
            }
            return bankSize;
        }

        private static bool IsHardCodedBank(MemoryBank firstBank, MemoryBank iterBank)
        {
            if (ReferenceEquals(firstBank, iterBank))
            {
                return false;
            }

            return iterBank.Name == "M2_Memory" || iterBank.Name == "Radio_Group";
        }

        private LegacyFirmwareDefinitionEntity Deserialize(string path)
        { 
            using (var fileStream = this._directoryService.OpenReadFile(path))
            {
                // The suffix check is ordinal and case-sensitive. The file stream is disposed once
                // the serializer returns.
                return this._serializer.Deserialize(path.EndsWith(".enc", StringComparison.Ordinal)
                    ? DataEncryptor.Decrypt(fileStream)
                    : fileStream);
            }
        }
    }
}
