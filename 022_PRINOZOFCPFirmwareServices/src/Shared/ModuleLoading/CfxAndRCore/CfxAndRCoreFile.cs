/*
 * Converts device memory images to and from line-based text, one data word per line.
 * CreateCfxContent walks each memory bank and uses SplitIntoWords to cut its segments into whole
 * words. It formats one line per word and moves the Pram entry word to the top. Parse reads CFX or
 * RCore text back, with ParseLine turning both layouts into bank letter, hex word address and hex
 * data. It then rebuilds an ObjectFile using each bank's word size.
 */
using PRINOZO.Common.Parameters.MemoryModel;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using static PRINOZO.Common.Extensions.System.EnumerableExtensions;


namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore
{
    public static class CfxAndRCoreFile
    {
        /// <summary>
        /// Selects the line layout that Parse accepts: RCore joins the bank letter and address in
        /// one token, while CFX separates them.
        /// </summary>
        public enum Format
        {
            RCore,
            CFX
        }

        public static string CreateCfxContent(IObjectFile deviceData)
        {
            var sb = new StringBuilder(1000);

            foreach (var memoryBank in deviceData.Data)
            {
                var memoryIdentifier = memoryBank.Key;
                var bufferSegments = memoryBank.Value;
                int wordSizeInBytes = deviceData.GetWordSizeInBytes(memoryIdentifier);

                // Set only for Pram, this is the entry point times the word size, a byte offset
                // compared with each word's ByteIndex; for example, entry 0x10 with 3-byte words
                // matches ByteIndex 0x30.
                uint? entryPointInWords = memoryIdentifier == MemoryIdentifier.Pram
                    ? deviceData.EntryPoint * (uint)wordSizeInBytes
                    : default(uint?);

                    //  Split into words

                foreach (var word in SplitIntoWords(bufferSegments, wordSizeInBytes))
                {
                    // The line holds the bank name's first letter, the word address (byte index
                    // divided by word size, at least four hex digits) and the word bytes as hex
                    // with no separator.
                    string line = string.Format(CultureInfo.InvariantCulture, "{0} {1:X4} {2}{3}",
                        memoryIdentifier.Name.First(), word.Location.ByteIndex / wordSizeInBytes, word.Data.ToHexString(string.Empty), Environment.NewLine);

                    //  If this is the entry segment, then add to front.

                    if ((entryPointInWords != null) && (entryPointInWords == word.Location.ByteIndex))
                    {
                        // Inserting at index 0 puts the entry word ahead of every line already
                        // written, including lines from earlier banks.
                        sb.Insert(0, line);
                    }
                    else
                    {
                        sb.Append(line);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lazily yields one segment per word, read back from segments; ranges are widened to word
        /// bounds so partial words are read as whole words.
        /// </summary>
        private static IEnumerable<IBufferSegment> SplitIntoWords(BufferSegmentCollection segments, int wordSizeInBytes)
        {
            var addressRanges = new List<AddressRange>(segments.Count * 10);

            foreach (var bufferSegment in segments)
            {
                var subAddressRanges = bufferSegment.Location.ExpandToWordBounds(wordSizeInBytes).SplitIntoSegments(wordSizeInBytes);

                // Segments that meet inside one word would produce that word twice, so a first
                // range equal to the last collected range is skipped.
                addressRanges.AddRange((addressRanges.Any() && (addressRanges.Last() == subAddressRanges.First())) ? subAddressRanges.Skip(1) : subAddressRanges);
            }

            // Select is deferred, so the reads happen only as the caller enumerates.
            return addressRanges.Select(segments.Read);
        }

        /// <summary>
        /// Processing stops at the first N line and ignores anything after it; an unknown bank
        /// letter throws NotImplementedException.
        /// </summary>
        public static ObjectFile Parse(Format fileFormat, string fileContent, IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            var objectFile = new ObjectFile(memoryBankProperties);

            // Accepts both \n and \r\n line ends, and empty lines are dropped.
            var fileLines = fileContent.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in fileLines)
            {
                var fields = ParseLine(fileFormat, line);

                if (fields[0] == "N")
                {
                    break;
                }

                uint address = uint.Parse(fields[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                uint data    = uint.Parse(fields[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                MemoryIdentifier memoryIdentifier;

                switch (fields[0])
                {
                    case "P" :  memoryIdentifier = MemoryIdentifier.Pram;   break;
                    case "X" :  memoryIdentifier = MemoryIdentifier.Xram;   break;
                    case "Y" :  memoryIdentifier = MemoryIdentifier.Yram;   break;
                    default  :  throw new NotImplementedException();
                }

                // A bank missing from memoryBankProperties throws KeyNotFoundException here.
                ushort wordSizeInBytes = memoryBankProperties[memoryIdentifier].WordSizeInBytes;

                // The byte offset is address times word size; the value's low wordSizeInBytes
                // bytes are stored most significant first on either endianness, so 0x123456 with
                // 3-byte words gives 12 34 56.
                objectFile.Add(memoryIdentifier, new BufferSegment(
                    (int)(address * wordSizeInBytes),
                    BitConverter.IsLittleEndian
                        ? BitConverter.GetBytes(data).Take(wordSizeInBytes).Reverse().ToArray()
                        : BitConverter.GetBytes(data).Skip(BitConverter.GetBytes(data).Length - wordSizeInBytes).ToArray()));
            }

            return objectFile;
        }

        /// <summary>
        /// Returns {bank letter, hex address, hex data}, or {N} for the end marker.
        /// </summary>
        private static string[] ParseLine(Format fileFormat, string line)
        {
            var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            switch (fileFormat)
            {
                case Format.RCore :
                {
                    if (fields[0] == "N")
                    {
                        return new[] { "N" };
                    }

                    // An RCore first token such as P0010 is split into its letter and four address
                    // digits, and the data is the second token.
                    return new[] { fields[0].Substring(0, 1), fields[0].Substring(1, 4), fields[1] };
                }
                case Format.CFX :
                {
                    // CFX lines already hold letter, address and data as separate tokens, so they
                    // are returned as they are.
                    return fields;
                }
                default :

                    throw new NotImplementedException();
            }
        }
    }
}
