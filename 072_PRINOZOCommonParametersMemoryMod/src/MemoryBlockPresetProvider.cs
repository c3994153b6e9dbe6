/*
 * Recognizes memory blocks whose names are one of a fixed set of prefixes followed by a number,
 * and turns that number into a zero-based preset index. The prefix list is built on first use and
 * cached in a static field, and a shared instance is created lazily.
 */
using System;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public class MemoryBlockPresetProvider : IMemoryBlockPresetProvider
    {
        private static string[] _specialBlockPrefixes;
        private static MemoryBlockPresetProvider _common;

        private static string[] SpecialBlockPrefixes
        {
            get
            {
                var result = _specialBlockPrefixes;
                // Concurrent first calls may each build an identical array, and whichever is
                // stored last is kept.
                if (result == null)
                {
                    result = new[] {
                        "RAM_Memory",
                        "EEPROM_Memory",
                        "EEPROM_DataLogMemory",
                    };
                    _specialBlockPrefixes = result;
                }

                return result;
            }
        }

        public static IMemoryBlockPresetProvider Common
        {
            get { return PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _common); }
        }

        public bool IsPresetBasedMemoryBlockPrefix(string memoryBlockPrefix)
        {
            // Needs an exact, case-sensitive match of the whole prefix, unlike the
            // case-insensitive prefix test used when reading a preset.
            return SpecialBlockPrefixes.Contains(memoryBlockPrefix);
        }

        public int? GetPresetFromMemoryBlock(string memoryBlockName)
        {
            for (int i = 0; i < SpecialBlockPrefixes.Length; i++)
            {
                string prefix = SpecialBlockPrefixes[i];
                int presetIndex;
                if (memoryBlockName.Length > prefix.Length &&
                    memoryBlockName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                    int.TryParse(memoryBlockName.Substring(prefix.Length), NumberStyles.Any, CultureInfo.InvariantCulture, out presetIndex))
                {
                    // Suffix numbers are one-based, so "EEPROM_Memory3" gives preset 2 and
                    // "RAM_Memory0" gives -1.
                    return presetIndex - 1;
                }
            }

            return null;
        }
    }
}
