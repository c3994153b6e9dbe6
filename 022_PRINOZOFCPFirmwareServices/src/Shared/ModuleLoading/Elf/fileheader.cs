/*
 * Decodes the fixed part of an ELF header that follows the 16 identifier bytes, using the 32-bit
 * ELF layout. The layout is two shorts, five ints, then six shorts, each read at a fixed offset in
 * the byte order the caller chooses. ElfFileLoader uses the program and section table fields to
 * find those tables. ElfFile checks SegmentType and uses Entry.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    /// <summary>
    /// Represents the .elf file header associated with an executable file. 
    /// https://en.wikipedia.org/wiki/Executable_and_Linkable_Format
    /// </summary>
    public class FileHeader
    {
        /// <summary>
        /// Object file types; the limit members bound the ranges reserved for
        /// operating-system-specific and processor-specific types.
        /// </summary>
        public enum HeaderType : short
        {
            None = 0,
            Relocatable = 1,
            Executable = 2,
            Shared = 3,
            Core = 4,
            OperatingSystemLowerLimit = 0x6000,
            OperatingSystemUpperLimit = 0x6FFF,
            ProcessorLowerLimit = 0x7000,
            ProcessorUpperLimit = 0x7FFF
        }

        public HeaderType SegmentType { get; }
        public short Machine { get; }
        public int Version { get; }
        public int Entry { get; }
        public int ProgramHeaderOffset { get; }
        public int SectionHeaderOffset { get; }
        public int Flags { get; }
        public short ElfHeaderSize { get; }
        public short ProgramHeaderEntrySize { get; }
        public short ProgramHeaderEntryCount { get; }
        public short SectionHeaderEntrySize { get; }
        public short SectionHeaderEntryCount { get; }
        public short SectionHeaderStringIndex { get; }

        public FileHeader(byte[] data, int offset, bool isBigEndian)
        {
            // 2 + 2 + 5 * 4 + 6 * 2 = 36 bytes, the extent read below.
            const int elfHeaderSize = 36;

            if (data.Length < elfHeaderSize)
            {
                throw new ArgumentOutOfRangeException("data", data.Length,
                    string.Format("At least {0} bytes are required for the elf header.", elfHeaderSize));
            }

            // The 36 bytes must fit after offset: with 52 bytes of data an offset of 16 passes,
            // while with 51 bytes it throws.
            if (offset > (data.Length - elfHeaderSize))
            {
                throw new ArgumentOutOfRangeException("offset", offset,
                    "Offset cannot be bigger than the data length.");
            }

            SegmentType = (HeaderType) data.GetShort(offset, isBigEndian);
            Machine = data.GetShort(offset + 2, isBigEndian);
            Version = data.GetInt(offset + 4, isBigEndian);
            // Read as signed; ElfFile casts it to uint for EntryPoint, so addresses above
            // 0x7FFFFFFF keep their bit pattern.
            Entry = data.GetInt(offset + 8, isBigEndian);
            ProgramHeaderOffset = data.GetInt(offset + 12, isBigEndian);
            SectionHeaderOffset = data.GetInt(offset + 16, isBigEndian);
            Flags = data.GetInt(offset + 20, isBigEndian);
            ElfHeaderSize = data.GetShort(offset + 24, isBigEndian);
            ProgramHeaderEntrySize = data.GetShort(offset + 26, isBigEndian);
            ProgramHeaderEntryCount = data.GetShort(offset + 28, isBigEndian);
            SectionHeaderEntrySize = data.GetShort(offset + 30, isBigEndian);
            SectionHeaderEntryCount = data.GetShort(offset + 32, isBigEndian);
            SectionHeaderStringIndex = data.GetShort(offset + 34, isBigEndian);
        }
    }
}
