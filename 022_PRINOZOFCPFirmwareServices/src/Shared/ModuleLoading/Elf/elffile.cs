/*
 * Validates a parsed ELF image and turns its loadable content into an ObjectFile. The constructor
 * checks the 16 identifier bytes and reads class, byte order and version from them. It then sorts
 * program headers into ordinary programs plus a special segment map and string table. When both
 * specials exist, SetMemoryNames labels each ordinary program with a memory name. CreateObjectFile
 * maps each name through IMemoryNameMap to a memory bank and places the program bytes at the
 * program's physical address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    /// <summary>
    /// Represents a file that is in the ELF (Executable and Linkable Format).
    /// https://en.wikipedia.org/wiki/Executable_and_Linkable_Format
    /// </summary>
    public class ElfFile
    {
        /// <summary>
        /// Taken from identifier byte 4; a value outside 0 to 2 is cast without complaint.
        /// </summary>
        public enum ArchitectureType : byte
        {
            Invalid = 0,
            DataType32 = 1,
            DataType64 = 2
        }

        private readonly List<ElfProgram> _programs = new List<ElfProgram>();
        /// <summary>
        /// Program headers of the SegmentMap and StringTable types; they are kept out of _programs
        /// and used only for naming. If several appear, the last one wins.
        /// </summary>
        private readonly ElfProgram _segmentMap;
        private readonly ElfProgram _stringTable;

        public int Version { get; }
        public bool IsBigEndian { get; }
        public ArchitectureType Architecture { get; }
        public FileHeader Header { get; }
        public IEnumerable<ElfProgram> Programs => _programs;
        public IEnumerable<ElfSection> Sections { get; }

        public ElfFile(IEnumerable<byte> identifier, FileHeader header, IEnumerable<ElfProgram> programs, IEnumerable<ElfSection> sections)
        {
            var identity = identifier.ToArray();

            if (identity.Length != 16)
            {
                throw new ArgumentOutOfRangeException("identifier", identity.Length,
                    "Exactly 16 identifier bytes are expected.");
            }

            if (!IsValidElfFile(identity))
            {
                throw new ArgumentException("Invalid .elf File. Make sure the file starts with the bytes: 0x7F, 0x45, " +
                                            "0x4C, and 0x46.", "identifier");
            }

            Architecture = (ArchitectureType) identity[4];
            // Byte 5 equal to 2 means big-endian; any other value is treated as little-endian.
            IsBigEndian = (identity[5] == 2);
            Version = identity[6];
            // Counts every program header, special ones included, so SegmentIndex is a position in
            // the original table. For [Loadable, SegmentMap, Loadable] the two kept programs get 0
            // and 2.
            var programIndex = 0;
            Header = header;
            Sections = sections;

            foreach (var program in programs)
            {
                if (program.Header.SegmentType == ProgramHeader.HeaderType.SegmentMap)
                {
                    _segmentMap = program;
                }
                else if (program.Header.SegmentType == ProgramHeader.HeaderType.StringTable)
                {
                    _stringTable = program;
                }
                else
                {
                    program.Header.SegmentIndex = programIndex;
                    _programs.Add(program);
                }
                programIndex++;
            }

            // Without both tables, every MemoryName stays empty.
            if ((_stringTable != null) && (_segmentMap != null))
                SetMemoryNames(_programs, _stringTable, _segmentMap);
        }

        private static void SetMemoryNames(IEnumerable<ElfProgram> programs, ElfProgram stringTable,
            ElfProgram segmentMap)
        {
            foreach (var program in programs)
            {
                // The segment map holds 8-byte entries, a segment index then a string-table
                // offset, always read with the big-endian flag set whatever IsBigEndian says.
                // SegmentIndex 2 reads its entry at bytes 16 and 20, and the name is set only if
                // the stored index matches.
                var fileOffset = program.Header.SegmentIndex * 8;

                if (segmentMap.Data.GetInt(fileOffset, true) == program.Header.SegmentIndex)
                {
                    fileOffset += 4;
                    var memoryNameOffset = segmentMap.Data.GetInt(fileOffset, true);
                    program.MemoryName = ReadString(stringTable.Data, memoryNameOffset);
                }
            }
        }

        private static string ReadString(byte[] data, int offset)
        {
            var address = offset;
            var builder = new StringBuilder();
            // Reads up to a zero byte or the end of data, one char per byte; an offset at or past
            // the end yields an empty string.
            for (; data.Length > address && data[address] != 0; address++)
            {
                builder.Append(Convert.ToChar(data[address]));
            }

            return builder.ToString();
        }

        public IObjectFile CreateObjectFile(IMemoryNameMap memoryNameMap,
            IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            // Only Executable headers qualify, so relocatable or shared objects are rejected here.
            if (Header.SegmentType != FileHeader.HeaderType.Executable)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Cannot create an object file from a ELF file of type '{Header.SegmentType}'. Images can only be created from executable ELF files."));
            }

            var objectFile = new ObjectFile(memoryBankProperties) {EntryPoint = (uint)Header.Entry};
            foreach (var program in Programs)
            {
                var memoryIdentifier = memoryNameMap.GetMemoryIdentifierFor(program.MemoryName);

                // A name with no matching bank fails the whole conversion, and the message lists
                // the supported memories.
                if (memoryBankProperties.ContainsKey(memoryIdentifier) == false)
                {
                    throw new InvalidOperationException(FormattableString.Invariant(
                        $"Memory '{memoryIdentifier}' is not supported. Only the following memories are supported: {string.Join(", ", memoryBankProperties.Keys)}."));
                }

                // Every ordinary program is added, including those with empty Data.
                objectFile.Add(memoryIdentifier,
                    new BufferSegment(program.Header.PhysicalAddress, program.Data, false));
            }

            return objectFile;
        }

        /// <summary>
        /// Compares the first four identifier bytes against the ELF magic number.
        /// </summary>
        private static bool IsValidElfFile(byte[] identifier)
        {
            var magic = new byte[] {0x7F, 0x45, 0x4C, 0x46};

            for (var index = 0; index < magic.Length; index++)
            {
                if (identifier[index] != magic[index])
                    return false;
            }

            return true;
        }
    }
}
