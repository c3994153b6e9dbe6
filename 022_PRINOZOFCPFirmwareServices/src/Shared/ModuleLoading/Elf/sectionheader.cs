/*
 * Decodes one 40-byte ELF section header of ten 32-bit fields in the caller's byte order.
 * ElfFileLoader builds one per entry of the section table, and ElfSection uses Offset and Size to
 * copy the section's bytes.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    /// <summary>
    /// Represents the .elf section header within the .elf file.
    /// https://en.wikipedia.org/wiki/Executable_and_Linkable_Format
    /// </summary>
    public class SectionHeader
    {
        /// <summary>
        /// Section types. Values 12 and 13 have no member, and the limit members bound the reserved
        /// ranges; the last of them needs the uint base type.
        /// </summary>
        public enum HeaderType : uint
        {
            Unused = 0,
            ProgramBits = 1,
            SymbolTable = 2,
            StringTable = 3,
            RelocationWithAddends = 4,
            HashTable = 5,
            DynamicLinking = 6,
            Notes = 7,
            NoBits = 8,
            Relocation = 9,
            Unspecified = 10,
            DynamicSymbolTable = 11,

            ConstructorsArray = 14,
            DestructorsArray = 15,
            PreConstructorsArray = 16,
            Group = 17,
            SymbolTableIndices = 18,
            DefinedTypeCount = 19,

            OperatingSystemLowerLimit = 0x60000000,
            OperatingSystemUpperLimit = 0x6FFFFFFF,
            ProcessorLowerLimit = 0x70000000,
            ProcessorUpperLimit = 0x7FFFFFFF,
            UserLowerLimit = 0x80000000,
            UserUpperLimit = 0xFFFFFFFF,
        }

        /// <summary>
        /// Offset into the section-name string table, the section that
        /// FileHeader.SectionHeaderStringIndex identifies; nothing here resolves it to a name.
        /// </summary>
        public int NameIndex { get; }
        public HeaderType SegmentType { get; }
        public int Flags { get; }
        public int Address { get; }
        public int Offset { get; }
        public int Size { get; }
        public int Link { get; }
        public int Info { get; }
        public int AddressAlignment { get; }
        public int EntrySize { get; }

        public SectionHeader(byte[] data, int offset, bool isBigEndian)
        {
            // Requires offset + 40 to fit within data, so with 100 bytes, 60 is the last valid
            // offset.
            if (offset < 0 || offset > (data.Length - 40))
            {
                throw new ArgumentOutOfRangeException("offset", offset,
                    "Offset cannot be bigger than the data length.");
            }

            NameIndex = data.GetInt(offset, isBigEndian);
            // Read as a signed int and reinterpreted through uint, so user-range types such as
            // 0x80000000 land on the unsigned enum values.
            SegmentType = (HeaderType) ((uint)data.GetInt(offset + 4, isBigEndian));
            Flags = data.GetInt(offset + 8, isBigEndian);
            Address = data.GetInt(offset + 12, isBigEndian);
            Offset = data.GetInt(offset + 16, isBigEndian);
            // Signed like Offset; ElfSection treats a zero or negative value as an empty section.
            Size = data.GetInt(offset + 20, isBigEndian);
            Link = data.GetInt(offset + 24, isBigEndian);
            Info = data.GetInt(offset + 28, isBigEndian);
            AddressAlignment = data.GetInt(offset + 32, isBigEndian);
            EntrySize = data.GetInt(offset + 36, isBigEndian);
        }
    }
}
