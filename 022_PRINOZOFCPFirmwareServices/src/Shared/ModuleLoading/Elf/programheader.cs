/*
 * Decodes one 32-byte ELF program header of eight 32-bit fields in the caller's byte order.
 * ElfFileLoader builds one per table entry. ElfFile uses SegmentType to pick out its segment map
 * and string table.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    /// <summary>
    /// Represents the .elf program header within the .elf file.
    /// https://en.wikipedia.org/wiki/Executable_and_Linkable_Format
    /// </summary>
    public class ProgramHeader
    {
        public enum HeaderType : uint
        {
            Unused = 0,
            Loadable = 1,
            DynamicLinking = 2,
            Interpreter = 3,
            Note = 4,
            Unspecified = 5,
            HeaderTable = 6,
            OperatingSystemLowerLimit = 0x60000000,
            OperatingSystemUpperLimit = 0x6FFFFFFF,
            ProcessorLowerLimit = 0x70000000,
            /// <summary>
            /// Processor-range types that ElfFile treats as the segment-to-memory-name map and the
            /// string table holding those names, not as loadable content.
            /// </summary>
            SegmentMap = 0x70123456,
            StringTable = 0x70123457,
            ProcessorUpperLimit = 0x7FFFFFFF
        }

        public HeaderType SegmentType { get; }
        public int Offset { get; }
        public int VirtualAddress { get; }
        public int PhysicalAddress { get; }
        public int FileSize { get; }
        public int MemorySize { get; }
        public int Flags { get; }
        public int Alignment { get; }
        /// <summary>
        /// Not read from the file: ElfFile assigns it as the header's position in the program
        /// table.
        /// </summary>
        public int SegmentIndex { get; set; }

        public ProgramHeader(byte[] data, int offset, bool isBigEndian)
        {
            // Requires offset + 32 to fit within data, so with 64 bytes offsets 0 to 32 are
            // accepted.
            if (offset < 0 || offset > (data.Length - 32))
            {
                throw new ArgumentOutOfRangeException("offset", offset,
                    "Offset cannot be bigger than the data length.");
            }

            // Read as a signed int and reinterpreted through uint, so values at or above
            // 0x80000000 land on the unsigned enum values.
            SegmentType = (HeaderType) ((uint)data.GetInt(offset, isBigEndian));
            Offset = data.GetInt(offset + 4, isBigEndian);
            VirtualAddress = data.GetInt(offset + 8, isBigEndian);
            PhysicalAddress = data.GetInt(offset + 12, isBigEndian);
            FileSize = data.GetInt(offset + 16, isBigEndian);
            MemorySize = data.GetInt(offset + 20, isBigEndian);
            Flags = data.GetInt(offset + 24, isBigEndian);
            Alignment = data.GetInt(offset + 28, isBigEndian);
        }
    }
}
