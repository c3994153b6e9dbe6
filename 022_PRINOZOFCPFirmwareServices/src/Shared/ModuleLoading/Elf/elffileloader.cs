/*
 * Loads an ELF file from disk into an ObjectFile. The whole file is read through IDirectoryService
 * and the first 16 bytes are taken as the identifier, whose byte 5 selects byte order. The header
 * parsed right after them gives the offsets, sizes and counts used to read program and section
 * headers. The results go to ElfFile, whose CreateObjectFile does the memory mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    public class ElfFileLoader : IObjectFileLoader
    {
        private readonly IDirectoryService _directoryService;
        private readonly IMemoryNameMap _memoryNameMap;
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;

        public ElfFileLoader(IMemoryNameMap memoryNameMap, IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties, IDirectoryService directoryService)
        {
            _memoryNameMap = memoryNameMap;
            _directoryService = directoryService;
            _memoryBankProperties = memoryBankProperties;
        }

        public IObjectFile LoadObjectFile(string filePath)
        {
            return Parse(filePath, _directoryService).CreateObjectFile(_memoryNameMap, _memoryBankProperties);
        }

        private static ElfFile Parse(string filename, IDirectoryService directoryService = null)
        {
            filename.ThrowIfNullOrWhiteSpace("filename");

            // A null service falls back to DirectoryService.Common, which covers a loader
            // constructed with a null directoryService.
            directoryService = directoryService ?? DirectoryService.Common;

            if (!directoryService.FileExists(filename))
                throw new IOException(FormattableString.Invariant($"The ELF file '{filename}' does not exist."));

            var data = directoryService.ReadAllBytes(filename);
            var identifier = new byte[16];
            // BlockCopy throws if the file is shorter than 16 bytes.
            Buffer.BlockCopy(data, 0, identifier, 0, identifier.Length);
            var bigEndian = (identifier[5] == 2);
            // The header starts at offset 16, right after the identifier.
            var elfHeader = new FileHeader(data, identifier.Length, bigEndian);
            // Both readers are lazy iterators. Programs are parsed when ElfFile's constructor
            // enumerates them, but sections only when Sections is enumerated, and again on every
            // enumeration, so a bad section header surfaces late.
            var sections = ReadSections(data, elfHeader, bigEndian);
            var programs = ReadPrograms(data, elfHeader, bigEndian);

            return new ElfFile(identifier, elfHeader, programs, sections);
        }

        private static IEnumerable<ElfProgram> ReadPrograms(byte[] data, FileHeader elfHeader, bool isBigEndian)
        {
            var fileOffset = elfHeader.ProgramHeaderOffset;
            var entrySize = elfHeader.ProgramHeaderEntrySize;
            var entryCount = elfHeader.ProgramHeaderEntryCount;

            for (var entryIndex = 0; entryIndex < entryCount; entryIndex++)
            {
                // Entry i starts at ProgramHeaderOffset + i * entry size; with offset 52 and size
                // 32, entry 2 starts at 116.
                var ph = fileOffset + (entrySize * entryIndex);
                yield return new ElfProgram(data, ph, isBigEndian);
            }
        }

        private static IEnumerable<ElfSection> ReadSections(byte[] data, FileHeader elfHeader, bool isBigEndian)
        {
            var fileOffset = elfHeader.SectionHeaderOffset;
            var sectionSize = elfHeader.SectionHeaderEntrySize;
            var sectionCount = elfHeader.SectionHeaderEntryCount;

            for (var sectionIndex = 0; sectionIndex < sectionCount; sectionIndex++)
            {
                var sh = fileOffset + (sectionSize * sectionIndex);
                yield return new ElfSection(data, sh, isBigEndian);
            }
        }
    }
}
