/*
 * Converts a legacy firmware definition entity into FirmwareMetadata, a list of memory banks whose
 * blocks hold firmware parameters with per-channel elements. ToFirmwareMetadata turns each block
 * definition with a supported bank name into a MemoryBank. It fills each bank with the blocks
 * whose memory group name, passed through ToNextGenBankName, equals the bank name. For versions
 * starting with "6." it adds two fixed banks, and it then adds a bank for every memory group not
 * yet covered. A block's parameters come from the platform map entry with the block's memory type
 * id, whose parameter set name picks a parameter collection. Numeric fields are text tagged
 * "hexadecimal" or "decimal" and parsed by the ToXFromFormat helpers.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    using Common.Definition.FirmwareStructures;
    using Common.Extensions.System;
    using Common.Parameters.MemoryModel;
    using Common.Parameters.MemoryModel.Entity;
    using Entities;
    using CYNORIA.Translators;
    using ITranslator = CYNORIA.Translators.ITranslator;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The instance only holds the entity for ToFirmwareMetadata; every other member is static and
    /// shares the lazily built caches below.
    /// </summary>
    public class LegacyFirmwareDefinitionEntityWrapper
    {
        private readonly LegacyFirmwareDefinitionEntity _firmwareDefinition;
        /// <summary>
        /// These static caches are filled on first access through the properties below and then
        /// kept for the life of the process, shared by all instances.
        /// </summary>
        private static string[] _translatorTypes;
        private static IEnumerable<ITranslator> _legacyTranslators;
        private static HashSet<string> _supportedMemoryBanks;

        /// <summary>
        /// Order matters: UpdateTranslatorData keeps the first type here for which a matching
        /// legacy translator exists, so a name available as both Double and Int32 maps as Double.
        /// </summary>
        private static string[] TranslatorTypes => _translatorTypes ?? (_translatorTypes = new[] { "Double", "Int32", "UInt32", "Boolean" });

        private static IEnumerable<ITranslator> LegacyTranslators => _legacyTranslators ?? (_legacyTranslators = TranslatorFactory.CreateLegacyTranslators());

        private static HashSet<string> SupportedMemoryBanks => _supportedMemoryBanks
                                                               ?? (_supportedMemoryBanks = MemoryIdentifier.AllSsi.ToHashSet(m => m.Name));

        public LegacyFirmwareDefinitionEntityWrapper(LegacyFirmwareDefinitionEntity firmwareDefinition)
        {
            if (firmwareDefinition == null)
            {
                throw new ArgumentNullException("firmwareDefinition", "Firmware configuration entity cannot be null.");
            }

            this._firmwareDefinition = firmwareDefinition;
        }

        public FirmwareMetadata ToFirmwareMetadata(FirmwareConfigurationVersion version)
        {
            // With no block definitions the result is an empty FirmwareMetadata, and the
            // version-specific banks below are not added either.
            if (this._firmwareDefinition.MemoryBlockCollection.MemoryBlockDefinition == null)
            {
                return new FirmwareMetadata();
            }

            // A block definition without a Name is tested by its memory type name instead, yet
            // ToMemoryBank still takes the bank name from Name.
            var memoryBankCollection = this._firmwareDefinition.MemoryBlockCollection.MemoryBlockDefinition
                                           .Where(b => IsSupportedMemoryBank(b.Name ?? b.MemoryType.Name))
                                           .Select(bank => ToMemoryBank(bank, this._firmwareDefinition))
                                           .ToList();

            // this information isn't encoded if the firmware definition
            // so the SWT must know a priori to create these banks for later use
            if (version.String.StartsWith("6.", StringComparison.Ordinal))
            {
                // The version test is an ordinal prefix match on the text, so "6.2" matches and
                // "16.0" does not. This bank collects the blocks of group "E2M2_Group", because
                // ToNextGenBankName maps that group to "M2_Memory".
                var m2_memory = new MemoryBank
                {
                    Address = 0,
                    WordSize = 1,
                    IsVolatile = true,
                    Name = "M2_Memory",
                    SizeInBytes = 15729,
                    MemoryBlocks = GetMemoryBlocksForBank(this._firmwareDefinition, "M2_Memory")
                };

                memoryBankCollection.Add(m2_memory);

                // ToNextGenBankName leaves "Radio_Group" unchanged, so blocks of that memory group
                // land in this bank.
                var radino_group = new MemoryBank
                {
                    Address = 0,
                    WordSize = 1,
                    IsVolatile = true,
                    SizeInBytes = 128,
                    Name = "Radio_Group",
                    MemoryBlocks = GetMemoryBlocksForBank(this._firmwareDefinition, "Radio_Group")
                };

                memoryBankCollection.Add(radino_group);
            }

            // This must run after every bank above exists, because it skips groups whose mapped
            // name is already a bank and would otherwise add them a second time.
            AddUnAssignedMemoryBlockGroups(this._firmwareDefinition, memoryBankCollection);

            return new FirmwareMetadata { MemoryBanks = memoryBankCollection };
        }

        public static bool IsSupportedMemoryBank(string bank) => SupportedMemoryBanks.Contains(bank);

        /// <summary>
        /// Maps a legacy memory group name to the bank name used in the output. For example,
        /// "EEPROM_Group" becomes "EEPROM", "E2M2_Group" becomes "M2_Memory" and "Radio_Group"
        /// stays as it is. Replace removes every "_Group" in the name, not just a trailing one, and
        /// a name without it passes through unchanged.
        /// </summary>
        public static string ToNextGenBankName(string name)
        {
            if (name == "Radio_Group")
            {
                return name;
            }

            if (name == "E2M2_Group")
            {
                return "M2_Memory";
            }

            return name.Replace("_Group", "");
        }

        /// <summary>
        /// "hexadecimal" text is parsed with HexNumber, which takes no "0x" prefix: "1F" gives 31,
        /// and "FFFFFFFF" fills all 32 bits and gives -1. "decimal" uses the invariant culture. Any
        /// other format, including null, throws ArgumentOutOfRangeException, and unparsable text
        /// throws from Parse.
        /// </summary>
        public static int ToIntFromFormat(string format, string actual)
        {
            switch (format)
            {
                case "hexadecimal":
                    return int.Parse(actual, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                case "decimal":
                    return int.Parse(actual, CultureInfo.InvariantCulture);

                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown Format");
            }
        }

        /// <summary>
        /// Works like ToIntFromFormat but unsigned, so hexadecimal "FFFFFFFF" gives 4294967295, and
        /// a leading minus sign in decimal text fails to parse.
        /// </summary>
        public static uint ToUnsignedIntFromFormat(string format, string actual)
        {
            switch (format)
            {
                case "hexadecimal":
                    return uint.Parse(actual, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                case "decimal":
                    return uint.Parse(actual, CultureInfo.InvariantCulture);

                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown Format");
            }
        }

        /// <summary>
        /// Hexadecimal text becomes a whole number, for example "FF" gives 255.0. Decimal text may
        /// carry a fraction or exponent and uses '.' as separator whatever the machine culture.
        /// </summary>
        public static double ToDoubleFromFormat(string format, string actual)
        {
            switch (format)
            {
                case "hexadecimal":
                    // For double, NumberStyles.HexNumber is rejected by the framework, so the
                    // hexadecimal text is read as an integer and widened to double.
                    return long.Parse(actual, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                case "decimal":
                    return double.Parse(actual, CultureInfo.InvariantCulture);

                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown Format");
            }
        }

        /// <summary>
        /// Values above 255, such as hexadecimal "1FF" or decimal "300", throw OverflowException.
        /// </summary>
        public static byte ToByteFromFormat(string format, string actual)
        {
            switch (format)
            {
                case "hexadecimal":
                    return byte.Parse(actual, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                case "decimal":
                    return byte.Parse(actual, CultureInfo.InvariantCulture);

                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown Format");
            }
        }

        /// <summary>
        /// Searches the shared legacy translators for one whose Name equals
        /// parameter.TranslatorName, trying each entry of TranslatorTypes in turn. On a match, the
        /// parameter's TranslatorName is replaced by the translator's "Implementation" property.
        /// TranslatorData then gets a copy of all the translator's properties plus the matched
        /// type. Without a match a console message is written and existing TranslatorData is kept;
        /// only a null one receives a default with Scale and PC_Scale at 1.0.
        /// </summary>
        public static void UpdateTranslatorData(FirmwareParameter parameter)
        {
            var type = "Double";

            ITranslator legacyTranslator = null;
            foreach (var tt in TranslatorTypes)
            {
                type = tt;

                legacyTranslator =
                    LegacyTranslators.FirstOrDefault(legacyTrans => legacyTrans.Name == parameter.TranslatorName && legacyTrans.TranslatorType.Name == tt);
                if (legacyTranslator != null)
                {
                    break;
                }
            }

            if (legacyTranslator == null)
            {
                System.Console.WriteLine("No mapping translator found for: {0}", parameter.TranslatorName);
                if (parameter.TranslatorData == null)
                {
                    parameter.TranslatorData = new TranslatorData
                    {
                        TranslatorProperties = new Dictionary<string, object>
                        {
                            { "Scale", 1.0 },
                            { "PC_Scale", 1.0 }
                        }
                    };
                }

                return;
            }

            // Copying the properties means the Scale and PC_Scale additions below go into a new
            // dictionary, not the one held by the cached translator.
            var propertiesMap = new Dictionary<string, object>(legacyTranslator.Properties);

            // The indexer throws KeyNotFoundException when the translator has no "Implementation"
            // property.
            parameter.TranslatorName = propertiesMap["Implementation"].ToString();
            parameter.TranslatorData = new TranslatorData
            {
                TranslatorName = propertiesMap["Implementation"].ToString(),
                TranslatorType = type,
                TranslatorProperties = propertiesMap
            };

            // Both scale keys end up present on every path, at a neutral 1.0 unless the translator
            // supplied its own value.
            if (!parameter.TranslatorData.TranslatorProperties.ContainsKey("Scale"))
            {
                parameter.TranslatorData.TranslatorProperties.Add("Scale", 1.0);
            }

            if (!parameter.TranslatorData.TranslatorProperties.ContainsKey("PC_Scale"))
            {
                parameter.TranslatorData.TranslatorProperties.Add("PC_Scale", 1.0);
            }
        }

        private static MemoryBank ToMemoryBank(
            LegacyFirmwareDefinitionMemoryBlockCollectionMemoryBlockDefinitionEntity fwdefBank,
            LegacyFirmwareDefinitionEntity definition)
        {
            // Bits per word divided by 8 gives a word size in bytes: 16 gives 2 and 8 gives 1, and
            // integer division drops any remainder, so 12 gives 1.
            var bitsPerWord = (byte)(ToUnsignedIntFromFormat(fwdefBank.BitsPerWord.Format, fwdefBank.BitsPerWord.Value) / 8);

            // Any bank whose name contains "EEPROM", in any letter case, is marked non-volatile,
            // and all other banks are volatile.
            return new MemoryBank
            {
                Name = fwdefBank.Name,
                WordSize = bitsPerWord,
                MemoryBlocks = GetMemoryBlocksForBank(definition, fwdefBank.Name),
                IsVolatile = !fwdefBank.Name.ToUpperInvariant().Contains("EEPROM"),
                SizeInBytes = ToUnsignedIntFromFormat(fwdefBank.Length.Format, fwdefBank.Length.Value),
                Address = ToUnsignedIntFromFormat(fwdefBank.BaseInstrumentAddress.Format, fwdefBank.BaseInstrumentAddress.Value)
            };
        }

        /// <summary>
        /// Takes the blocks whose memory group maps to this bank, leaving out the block named like
        /// the bank itself and any block named like a supported bank. "PRAM" is the exception and
        /// is kept whenever its group matches. For example, in bank "EEPROM" a block named "EEPROM"
        /// is skipped and a block named "Calib" is taken.
        /// </summary>
        private static List<MemoryBlock> GetMemoryBlocksForBank(LegacyFirmwareDefinitionEntity definition, string bank)
        {
            return definition.MemoryBlockCollection.MemoryBlockDefinition
                             .Where(m =>
                                        ToNextGenBankName(m.MemoryGroup.Name) == bank
                                        && ((m.Name != bank && !IsSupportedMemoryBank(m.Name)) || m.Name == "PRAM"))
                             .Select(block => ToMemoryBlock(block, definition))
                             .ToList();
        }

        private static MemoryBlock ToMemoryBlock(
            LegacyFirmwareDefinitionMemoryBlockCollectionMemoryBlockDefinitionEntity block,
            LegacyFirmwareDefinitionEntity definition)
        {
            // The block's memory type value is parsed as decimal text for each map entry it is
            // compared with. SingleOrDefault throws if two entries share the id, and no match
            // gives the block an empty parameter list.
            var map =
                definition.PlatformMap.ParamMap.SingleOrDefault(
                    m =>
                        m.MemoryTypeID == ushort.Parse(block.MemoryType.Value, CultureInfo.InvariantCulture));

            var bitsPerWord = ToUnsignedIntFromFormat(block.BitsPerWord.Format, block.BitsPerWord.Value);
            // PRAM blocks always get offset 0, whatever their base address says.
            var pram = block.Name == "PRAM";
            return new MemoryBlock
            {
                Name = block.Name,
                BitsPerWord = bitsPerWord,
                IsBigEndian = block.IsBigEndian,
                Parameters = GetParameters(definition.ParameterSets, map, bitsPerWord),
                Offset = pram ? 0 : ToUnsignedIntFromFormat(block.BaseInstrumentAddress.Format, block.BaseInstrumentAddress.Value),
                SizeInWords = ToUnsignedIntFromFormat(block.BufferLengthInWords.Format, block.BufferLengthInWords.Value)
            };
        }

        /// <summary>
        /// Each memory group whose mapped name is not yet a bank becomes a new bank holding all of
        /// that group's blocks, with no filtering. Address, WordSize and SizeInBytes stay at their
        /// default values.
        /// </summary>
        private static void AddUnAssignedMemoryBlockGroups(LegacyFirmwareDefinitionEntity firmwareDefinition, List<MemoryBank> banks)
        {
            var bankNames = new HashSet<string>(banks.ToHashSet(b => b.Name));

            foreach (var g in firmwareDefinition.MemoryBlockCollection.MemoryBlockDefinition.GroupBy(d => d.MemoryGroup.Name).Where(g => !bankNames.Contains(ToNextGenBankName(g.Key))))
            {
                var name = ToNextGenBankName(g.Key);
                var bank = new MemoryBank
                {
                    Name = name,
                    IsVolatile = !name.ToUpperInvariant().Contains("EEPROM")
                };

                foreach (var block in g)
                {
                    bank.MemoryBlocks.Add(ToMemoryBlock(block, firmwareDefinition));
                }

                banks.Add(bank);
            }
        }

        /// <summary>
        /// Returns the parameters of the first collection whose Name, or ParamSetType name, equals
        /// the map's ParamSetTypeName. A null map, a null type name or no such collection yields an
        /// empty list.
        /// </summary>
        private static List<FirmwareParameter> GetParameters(
            LegacyFirmwareDefinitionParameterSetsEntity parameterSets,
            LegacyFirmwareDefinitionPlatformMapParamMapEntity paramMap,
            uint bitsPerword)
        {
            if (paramMap == null)
            {
                return new List<FirmwareParameter>();
            }

            var paramCollection =
                parameterSets.ParameterCollection.Where(collection => paramMap.ParamSetTypeName != null
                                                                           && (collection.Name == paramMap.ParamSetTypeName || (collection.ParamSetType != null && collection.ParamSetType.Name == paramMap.ParamSetTypeName)))
                             .FirstOrDefault();

            if (paramCollection != null)
            {
                return ToParameterCollection(paramCollection, bitsPerword);
            }

            return new List<FirmwareParameter>();
        }

        /// <summary>
        /// Entries sharing a name, or the identifier name when Name is null, form one
        /// FirmwareParameter whose channels are those entries. Its scalar fields come from the
        /// entry with the lowest block address.
        /// </summary>
        private static List<FirmwareParameter> ToParameterCollection(LegacyFirmwareDefinitionParameterSetsParameterCollectionEntity parameterCollection, uint bitsPerWord)
        {
            var instrumentParameters = new List<FirmwareParameter>();

            foreach (var grouping in parameterCollection.ParamDefinition.GroupBy(p => p.Name ?? p.ParameterIdentifier.Name))
            {
                var firstParam = grouping
                                  .OrderBy(d => ToUnsignedIntFromFormat(d.BlockAddress.Format, d.BlockAddress.Value))
                                  .First();

                var bitMask = ToUnsignedIntFromFormat(firstParam.BitMask.Format, firstParam.BitMask.Value);
                // A zero mask is replaced by BitUtils.MaxUInt32ValueForBits for the word width
                // before its bits are counted.
                if (bitMask == 0)
                {
                    bitMask = PRINOZO.Common.ComponentFramework.Utils.BitUtils.MaxUInt32ValueForBits(bitsPerWord);
                }

                // Any SignedValue other than false counts as one sign bit.
                var signBits = firstParam.SignedValue != false ? 1 : 0;

                var firstBlockAddress = ToUnsignedIntFromFormat(firstParam.BlockAddress.Format, firstParam.BlockAddress.Value);

                // IntegerBits is the number of mask bits, capped at the word width, minus the sign
                // bit. For example, mask 0x0FFF in a 16-bit signed word gives min(16, 12) - 1 =
                // 11.
                var parameter = new FirmwareParameter
                {
                    FractionalBits = 0,
                    Name = grouping.Key,
                    SignBits = (byte)signBits,
                    IsReadOnly = firstParam.IsReadOnly,
                    WordOffset = firstBlockAddress,
                    TranslatorName = firstParam.TranslatorIdentifier.Name,
                    Elements = GetParameterElements(grouping, firstBlockAddress, bitsPerWord),
                    IntegerBits = (byte)(Math.Min((long)bitsPerWord, CountBitsInMask(bitMask)) - signBits)
                };
                
                // This runs after TranslatorName has been taken from the first entry, which the
                // call may replace with the matched implementation name.
                UpdateTranslatorData(parameter);

                instrumentParameters.Add(parameter);
            }

            return instrumentParameters;
        }

        /// <summary>
        /// Builds one element per channel, and the first entry met for a channel in source order
        /// wins, while later duplicates are ignored. Offset is counted from the parameter's first
        /// block address: a first address 0x10 and an entry at 0x12 with block offset 1 give 3. The
        /// list is returned in ascending channel order.
        /// </summary>
        private static List<ParameterElement> GetParameterElements(
            IGrouping<string, LegacyFirmwareDefinitionParameterSetsParameterCollectionParamDefinitionEntity> grouping,
            uint firstBlockAddress,
            uint bitsPerWord)
        {
            var elementMap = new Dictionary<ushort, ParameterElement>();

            foreach (var p in grouping)
            {
                var channel = p.Channel;
                if (elementMap.ContainsKey(channel))
                {
                    continue;
                }

                // Here a zero mask goes through NormalizeMask, not BitUtils as in
                // ToParameterCollection.
                var bitMask = ToUnsignedIntFromFormat(p.BitMask.Format, p.BitMask.Value);
                var blockAddress = ToUnsignedIntFromFormat(p.BlockAddress.Format, p.BlockAddress.Value);
                var blockOffset = ToUnsignedIntFromFormat(p.BlockOffset.Format, p.BlockOffset.Value);

                var element = new ParameterElement
                {
                    Mask = NormalizeMask(bitMask, bitsPerWord),
                    Offset = (blockAddress - firstBlockAddress) + blockOffset,
                    Max = ToDoubleFromFormat(p.MaxValue.Format, p.MaxValue.Value),
                    Min = ToDoubleFromFormat(p.MinValue.Format, p.MinValue.Value),
                    Default = ToDoubleFromFormat(p.Default.Format, p.Default.Value),
                    ScaleFactor = ToDoubleFromFormat(p.ScaleFactor.Format, p.ScaleFactor.Value)
                };

                elementMap.Add(channel, element);
            }

            return elementMap.OrderBy(e => e.Key).Select(kvp => kvp.Value).ToList();
        }

        // https://stackoverflow.com/a/9831661
        private static int CountBitsInMask(uint mask)
        {
            // Tests the lowest bit and shifts right until no set bits remain, so 0x0FFF counts 12
            // and 0 counts 0.
            var count = 0;
            while (mask != 0)
            {
                if ((mask & 1) == 1)
                {
                    ++count;
                }

                mask >>= 1;
            }

            return count;
        }

        private static uint NormalizeMask(uint mask, uint bitsPerWord)
        {
            // A nonzero mask is returned unchanged. A zero mask becomes the lowest bitsPerWord
            // bits set: 16 gives 0x0000FFFF and 32 gives 0xFFFFFFFF.
            if (mask != 0)
            {
                return mask;
            }

            return uint.MaxValue >> (32 - (int)bitsPerWord);
        }
    }
}
