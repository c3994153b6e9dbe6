/*
 * Marks firmware parameters whose element masks claim the same bit of the same byte in a memory
 * bank, setting Overlaps on both the later parameter and the one that first claimed that bit. Each
 * bank is scanned with fresh lookup tables, so parameters in different banks are never compared.
 * Within a bank, blocks are visited in list order and parameters in ascending WordOffset order,
 * and this order decides which parameter counts as the first claimant. Overlaps is only ever set
 * to true here, never cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.PostProcessing
{
    public class ParameterOverlapCalculator : IMetadataPostProcessor
    {
        public void UpdateMetadataProperties(FirmwareMetadata metadata, FirmwarePlatform platform)
        {
            if (metadata?.MemoryBanks == null)
            {
                throw new ArgumentNullException(nameof(metadata), "Metadata object cannot be null.");
            }

            foreach (var bank in metadata.MemoryBanks)
            {
                // addressByte records which bit positions (0 to 7) of each byte address are
                // already taken. usedBytesByAdressAndBit records which block:parameter key took
                // each one, and parameters maps those keys back to the parameter objects.
                var addressByte = new Dictionary<uint, List<byte>>();
                var usedBytesByAdressAndBit = new Dictionary<uint, Dictionary<int, string>>();
                var parameters = new Dictionary<string, FirmwareParameter>();

                foreach (var memoryBlock in bank.MemoryBlocks)
                {
                    if (memoryBlock.Parameters.Count > 0)
                    {
                        foreach (var parameter in memoryBlock.Parameters.OrderBy(x => x.WordOffset))
                        {
                            // Keys combine block and parameter name, so a repeated name within one
                            // block resolves to the first parameter stored under it.
                            var paramLocationString = memoryBlock.Name + ":" + parameter.Name;
                            if (!parameters.ContainsKey(paramLocationString))
                            {
                                parameters.Add(paramLocationString, parameter);
                            }

                            foreach (var element in parameter.Elements)
                            {
                                for (var bIx = 0; bIx < memoryBlock.BytesPerWord; bIx++)
                                {
                                    // Byte address within the bank is block offset (in bank words)
                                    // times word size, plus the element's word position in bytes,
                                    // plus the byte index. Example: Offset 4, WordSize 2,
                                    // WordOffset 3, element Offset 1, BytesPerWord 2 gives 8 + 8 +
                                    // bIx, so bytes 16 and 17.
                                    var address = (uint)((memoryBlock.Offset * bank.WordSize) + ((parameter.WordOffset + element.Offset) * memoryBlock.BytesPerWord) + bIx);
                                    if (!usedBytesByAdressAndBit.ContainsKey(address))
                                    {
                                        usedBytesByAdressAndBit.Add(address, new Dictionary<int, string>());
                                    }

                                    // The mask becomes a bit string padded to the full word width,
                                    // most significant bit first, so byte index 0 reads the top
                                    // eight bits. Example: with 2 bytes per word, 0x00FF becomes
                                    // 0000000011111111, so byte 0 has no bits set and byte 1 has
                                    // all eight.
                                    var currentBitUsageBool = Convert.ToString(element.Mask, 2).PadLeft(8 * (int)memoryBlock.BytesPerWord, '0').Select(c => c.ToString(CultureInfo.InvariantCulture) == "1").ToArray();
                                    for (byte bit = 0; bit < 8; bit++)
                                    {
                                        // This is the position in the padded string. bit itself
                                        // stays 0 to 7 and is the value stored per address.
                                        var bitToCheck = bit + (8 * bIx);
                                        if (currentBitUsageBool[bitToCheck] == true)
                                        {
                                            if (addressByte.Keys.Any(m => m == address))
                                            {
                                                // The bit is already taken, so this parameter and
                                                // the recorded first claimant are both flagged. The
                                                // claimant record is kept as it is.
                                                if (addressByte[address].Contains(bit))
                                                {
                                                    parameter.Overlaps = true;
                                                    var usedBy = usedBytesByAdressAndBit[address][bit];
                                                    if (!parameters[usedBy].Overlaps)
                                                    {
                                                        parameters[usedBy].Overlaps = true;
                                                    }
                                                }
                                                else
                                                {
                                                    addressByte[address].Add(bit);
                                                    if (!usedBytesByAdressAndBit[address].ContainsKey(bit))
                                                    {
                                                        usedBytesByAdressAndBit[address].Add(bit, paramLocationString);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                addressByte.Add(address, new List<byte> { bit });
                                                // The per-address claimant map was created above, so
                                                // a new address can record its first bit directly.
                                                usedBytesByAdressAndBit[address].Add(bit, paramLocationString);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
