/*
 * Turns six packed byte tables (contexts, groups, ranges, bit counts, element counts,
 * enumerations) into arrays of definition objects. The caller supplies how many records each table
 * holds. Each table is walked with its own byte cursor p, reset to 0 before each loop. Fixed-size
 * records advance p by a constant, while context, group and enumeration records carry a count byte
 * that sets their length.
 */
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    public class LpiDefinition
    {
        public readonly int VersionMajor;
        public readonly int VersionMinor;

        public IReadOnlyList<LpiDefinitionContext> Contexts;
        public IReadOnlyList<LpiDefinitionGroup> Groups;
        public IReadOnlyList<LpiDefinitionRange> Ranges;
        public IReadOnlyList<LpiDefinitionBitCount> BitCounts;
        public IReadOnlyList<LpiDefinitionElementCount> ElementCounts;
        public IReadOnlyList<LpiDefinitionEnumeration> Enumerations;

        public LpiDefinition(int versionMajor, int versionMinor,
            int numberOfContexts, byte[] contexts,
            int numberOfGroups, byte[] groups,
            int numberOfRanges, byte[] ranges,
            int numberOfBitCounts, byte[] bitCounts,
            int numberOfElementCounts, byte[] elementCounts,
            int numberOfEnumerations, byte[] enumerations)
        {
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;

            // A context record is a flags byte, a two-byte id at p + 1, a count n at p + 3, then
            // 2n bytes of group instances; with n = 3 the record spans 4 + 6 = 10 bytes and the
            // next one starts at p + 10.
            var c = new LpiDefinitionContext[numberOfContexts];
            int p = 0;
            for (int i = 0; i < numberOfContexts; i++)
            {
                var id = contexts.GetUInt16(p + 1);
                c[i] = new LpiDefinitionContext(contexts[p], id, contexts[p + 3], contexts.QuickSkip(p + 4).Take(2 * contexts[p + 3]).AsArray());
                p += 4 + (2 * contexts[p + 3]);
            }
            Contexts = c;

            // Group records use the same four-byte header layout, but each entry after it takes 6
            // bytes, so the stride is 4 + 6n.
            var g = new LpiDefinitionGroup[numberOfGroups];
            p = 0;
            for (int i = 0; i < numberOfGroups; i++)
            {
                var id = groups.GetUInt16(p + 1);
                g[i] = new LpiDefinitionGroup(groups[p], id, groups[p + 3], groups.QuickSkip(p + 4).Take(6 * groups[p + 3]).ToArray());
                p += 4 + (6 * groups[p + 3]);
            }
            Groups = g;

            // Ranges are fixed 8-byte records: GetInt reads the minimum at p and the maximum at p
            // + 4.
            var r = new LpiDefinitionRange[numberOfRanges];
            p = 0;
            for (int i = 0; i < numberOfRanges; i++)
            {
                var min = ranges.GetInt(p);
                var max = ranges.GetInt(p + 4);
                r[i] = new LpiDefinitionRange(min, max);
                p += 8;
            }
            Ranges = r;

            // Each bit-count record is two bytes, handed whole to LpiDefinitionBitCount, which
            // unpacks the fields.
            var b = new LpiDefinitionBitCount[numberOfBitCounts];
            p = 0;
            for (int i = 0; i < numberOfBitCounts; i++)
            {
                b[i] = new LpiDefinitionBitCount(bitCounts.QuickSkip(p).Take(2).ToArray());
                p += 2;
            }
            BitCounts = b;

            var e = new LpiDefinitionElementCount[numberOfElementCounts];
            p = 0;
            for (int i = 0; i < numberOfElementCounts; i++)
            {
                // Element counts are two-byte big-endian values, so bytes 0x01, 0x2C give 300.
                e[i] = new LpiDefinitionElementCount((elementCounts[p] << 8) | elementCounts[p + 1]);
                p += 2;
            }
            ElementCounts = e;

            // An enumeration record is a count byte n followed by 2n bytes, so its stride is 1 +
            // 2n.
            var n = new LpiDefinitionEnumeration[numberOfEnumerations];
            p = 0;
            for (int i = 0; i < numberOfEnumerations; i++)
            {
                n[i] = new LpiDefinitionEnumeration(enumerations[p], enumerations.QuickSkip(p + 1).Take(2 * enumerations[p]).ToArray());
                p += 1 + (2 * enumerations[p]);
            }
            Enumerations = n;
        }
    }
}
