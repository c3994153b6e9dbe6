/*
 * Converts a parsed firmware definition (memory banks, parameter sets, templates) into a
 * FirmwareMetadata model of memory banks, blocks and parameters. ToFirmwareMetadata maps every
 * bank through ToMemoryBank, ToMemoryBlock, ToFirmwareParameter, CompileElements and
 * AddTranslatorData, keeping each result paired with its source entity in a dictionary keyed by
 * bank id. It then folds extension banks into their memory group's bank, gives empty banks a
 * placeholder block in their group, sorts blocks by name, and drops banks left empty unless they
 * are listed as allowed to be empty. Legacy translators are created once on first use and cached
 * in a static field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CYNORIA.Translators;
using ITranslator = CYNORIA.Translators.ITranslator;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    /// <summary>
    /// Houses logic for mapping <see cref="FwdefXmlFirmwareConfigurationEntity"/> instances to <see cref="FirmwareMetadata"/> instances.
    /// </summary>
    public class XmlFirmwareDefinitionEntityWrapper
    {
        /// <summary>
        /// Banks whose blocks are moved into the bank named by their MemoryGroup.
        /// CollapseExtensionBanks then clears them, and AddPlaceholderBlocks never gives them a
        /// placeholder.
        /// </summary>
        private static readonly HashSet<string> ExtensionMemoryBanks = new HashSet<string> { "XRAM_Shared" };
        /// <summary>
        /// Banks kept in the result even with no blocks. In AddPlaceholderBlocks they get a
        /// placeholder at offset 0, even when their memory group is themselves.
        /// </summary>
        private static readonly HashSet<string> EmptyMemoryBanks = new HashSet<string> { MemoryIdentifier.Pram.Name, MemoryIdentifier.NfmiEeprom.Name };

        /// <summary>
        /// Set once in the constructor and read only by ToFirmwareMetadata.
        /// </summary>
        private readonly FwdefXmlFirmwareConfigurationEntity _firmwareConfig;

        public XmlFirmwareDefinitionEntityWrapper(FwdefXmlFirmwareConfigurationEntity firmwareConfig)
        {
            _firmwareConfig = firmwareConfig.ThrowIfNull(nameof(firmwareConfig));
        }

        /// <summary>
        /// Converts an <see cref="XmlFirmwareDefinitionEntityWrapper"/>'s underlying <see cref="FwdefXmlFirmwareConfigurationEntity"/> to a <see cref="FirmwareMetadata"/> instance.
        /// </summary>
        /// <returns>A <see cref="FirmwareMetadata"/> instance representing the underlying <see cref="FwdefXmlFirmwareConfigurationEntity"/>.</returns>
        public FirmwareMetadata ToFirmwareMetadata()
        {
            // Item1 is the converted bank and Item2 its source entity, kept for MemoryGroup,
            // Address, Size and ByteOrder in the later passes. ToDictionary throws
            // ArgumentException if two banks share an Id.
            Dictionary<string, Tuple<MemoryBank, FwdefXmlFirmwareConfigurationMemoryBankEntity>> banks =
                _firmwareConfig.MemoryBankCollection.ToDictionary(fwBank => fwBank.Id, fwBank => Tuple.Create(ToMemoryBank(fwBank, _firmwareConfig.ParameterSetCollection, _firmwareConfig.TemplateCollection), fwBank));

            // Collapse runs first, so placeholder creation sees the blocks it moved into parent
            // banks when it picks endianness from a parent's first block.
            CollapseExtensionBanks(banks);
            AddPlaceholderBlocks(banks);

            // Order the blocks by name.
            foreach (KeyValuePair<string, Tuple<MemoryBank, FwdefXmlFirmwareConfigurationMemoryBankEntity>> kvp in banks)
            {
                // Sorting comes after both passes, so moved and placeholder blocks are ordered
                // too. Each bank's block list is replaced by a new sorted list.
                kvp.Value.Item1.MemoryBlocks = kvp.Value.Item1.MemoryBlocks.OrderBy(b => b.Name).ToList();
            }

            // A bank with no blocks is dropped unless its name is in EmptyMemoryBanks. For
            // example, an extension bank emptied by collapsing does not appear. The surviving
            // banks are ordered by name.
            return new FirmwareMetadata
            {
                MemoryBanks = banks.Where(kvp => kvp.Value.Item1.MemoryBlocks.Any() || EmptyMemoryBanks.Contains(kvp.Value.Item1.Name)).Select(kvp => kvp.Value.Item1).OrderBy(b => b.Name).ToList()
            };
        }

        /// <summary>
        /// Collapse those memory banks whose individual blocks should reside in another bank.
        /// </summary>
        /// <param name="banks">An unordered dictionary of <see cref="MemoryBank"/> instances, keyed by name.</param>
        private static void CollapseExtensionBanks(Dictionary<string, Tuple<MemoryBank, FwdefXmlFirmwareConfigurationMemoryBankEntity>> banks)
        {
            // Dictionary keys are bank Ids, so this selects the extension banks by id. Only the
            // banks' block lists change in the loop, not the dictionary being enumerated.
            foreach (KeyValuePair<string, Tuple<MemoryBank, FwdefXmlFirmwareConfigurationMemoryBankEntity>> kvp in banks.Where(kvp => ExtensionMemoryBanks.Contains(kvp.Key)))
            {
                FwdefXmlFirmwareConfigurationMemoryBankEntity fwBank = kvp.Value.Item2;
                MemoryBank bank = kvp.Value.Item1;
                // The indexer throws KeyNotFoundException if MemoryGroup names no bank in the
                // dictionary.
                MemoryBank parentBank = banks[fwBank.MemoryGroup].Item1;

                // Add the blocks to the parent...
                parentBank.MemoryBlocks.AddRange(bank.MemoryBlocks);

                // Create a single block inside the parent to hold extension blocks...
                bool isBigEndian = bank.MemoryBlocks.First().IsBigEndian;
                // First() above throws on an extension bank with no blocks. This summary block
                // spans the whole extension bank. For example, a word size of 3 and 96 bytes gives
                // BitsPerWord 24 and SizeInWords 32, at the bank's address.
                var parentBlock = new MemoryBlock
                {
                    Name = bank.Name,
                    IsBigEndian = isBigEndian,
                    Offset = bank.Address,
                    BitsPerWord = bank.WordSize * 8u,
                    SizeInWords = bank.SizeInBytes / bank.WordSize
                };
                // The parent now holds the extension's own blocks plus this summary block. Its
                // size becomes the largest value GetUpdatedSizeInBytes returns over all of its
                // blocks.
                parentBank.MemoryBlocks.Add(parentBlock);

                // Update the parent's size appropriately...
                parentBank.SizeInBytes = parentBank.MemoryBlocks.Select(b => EmmFirmwareDefinitionConverter.GetUpdatedSizeInBytes(parentBank, b)).Max();

                // Clear the extension banks so they don't clutter up the final mefb.
                bank.MemoryBlocks.Clear();
            }
        }

        /// <summary>
        /// Gives each bank that has no blocks a single block in its memory-group bank. The block is
        /// named after the bank and sized from the source entity.
        /// </summary>
        private static void AddPlaceholderBlocks(Dictionary<string, Tuple<MemoryBank, FwdefXmlFirmwareConfigurationMemoryBankEntity>> banks)
        {
            // The Where filter is evaluated lazily. A bank that gained a placeholder earlier in
            // this loop (as someone's group) is no longer empty when it is reached, so it is
            // skipped.
            foreach (KeyValuePair<string, Tuple<MemoryBank, FwdefXmlFirmwareConfigurationMemoryBankEntity>> kvp in banks.Where(kvp => !kvp.Value.Item1.MemoryBlocks.Any()))
            {
                FwdefXmlFirmwareConfigurationMemoryBankEntity fwBank = kvp.Value.Item2;
                MemoryBank bank = kvp.Value.Item1;

                // Such banks may be their own memory group and are placed at offset 0.
                bool isMemoryGroup = EmptyMemoryBanks.Contains(fwBank.Id);

                // A placeholder is made only for a non-extension bank whose group exists, and
                // either the group is a different bank or the bank is allowed to be empty. For
                // example, a bank "A" with MemoryGroup "A" that is not in EmptyMemoryBanks gets
                // none, so it stays empty and is dropped later.
                if (!ExtensionMemoryBanks.Contains(fwBank.Id) &&
                    banks.ContainsKey(fwBank.MemoryGroup) &&
                    (fwBank.MemoryGroup != fwBank.Id || isMemoryGroup))
                {
                    // SizeInWords comes straight from the source Size. Bits per word come from the
                    // bank's own word size, e.g. WordSize 2 gives 16.
                    MemoryBlock block = new MemoryBlock
                    {
                        Name = fwBank.Id,
                        BitsPerWord = bank.WordSize * 8u,
                        Offset = isMemoryGroup ? 0u : fwBank.Address,
                        SizeInWords = fwBank.Size
                    };

                    // When MemoryGroup equals Id (allowed-empty banks), the parent is the bank
                    // itself.
                    MemoryBank parentBank = banks[fwBank.MemoryGroup].Item1;

                    // Endianness precedence: the source bank's explicit byte order, then the
                    // parent's first existing block, otherwise big-endian.
                    if (fwBank.ByteOrder.HasValue)
                    {
                        block.IsBigEndian = fwBank.ByteOrder.Value == FwdefXmlByteOrder.BigEndian;
                    }
                    else if (parentBank.MemoryBlocks.Any())
                    {
                        MemoryBlock parentBlock = parentBank.MemoryBlocks.First();
                        block.IsBigEndian = parentBlock.IsBigEndian;
                    }
                    else
                    {
                        block.IsBigEndian = true;
                    }

                    // The size is updated before the block is added, from this one block, unlike
                    // the maximum over all blocks taken when collapsing.
                    parentBank.SizeInBytes = EmmFirmwareDefinitionConverter.GetUpdatedSizeInBytes(parentBank, block);
                    parentBank.MemoryBlocks.Add(block);
                }
            }
        }

        /// <summary>
        /// Word size is BitsPerWord / 8 with integer truncation. For example, 24 bits gives 3
        /// bytes, and a Size of 100 words gives SizeInBytes 300. Source Size is counted in words.
        /// </summary>
        private static MemoryBank ToMemoryBank(FwdefXmlFirmwareConfigurationMemoryBankEntity fwdefBank, FwdefXmlFirmwareConfigurationParameterSetEntity[] parameterSetCollection, FwdefXmlFirmwareConfigurationTemplateEntity[] templateCollection)
        {
            byte wordSize = (byte)(fwdefBank.BitsPerWord / 8);

            return new MemoryBank
            {
                Name = fwdefBank.Id,
                WordSize = wordSize,
                Address = fwdefBank.Address,
                SizeInBytes = fwdefBank.Size * wordSize,
                IsVolatile = IsVolatileMemoryBankName(fwdefBank.Id),
                MemoryBlocks = fwdefBank.MemoryBlockCollection.Select(block => ToMemoryBlock(block, parameterSetCollection, templateCollection)).ToList(),
            };
        }

        /// <summary>
        /// Identifiers recognised by MemoryIdentifier use their own volatility flag. Any other name
        /// is non-volatile exactly when it contains "EEPROM" in any letter case, e.g. "ExtEeprom"
        /// is non-volatile and "XRAM" is volatile.
        /// </summary>
        private static bool IsVolatileMemoryBankName(string memoryBankName)
        {
            bool isVolatile;

            if (MemoryIdentifier.IsPreBuiltSsiIdentifierName(memoryBankName))
            {
                isVolatile = MemoryIdentifier.ByName(memoryBankName).IsVolatile;
            }
            else
            {
                isVolatile = !memoryBankName.Contains("EEPROM", StringComparison.OrdinalIgnoreCase);
            }

            return isVolatile;
        }

        /// <summary>
        /// Looks up the block's parameter set by id. Without a match the block gets no parameters,
        /// 0 bits per word and size 0, and its endianness comes only from the block's own byte
        /// order (default little-endian).
        /// </summary>
        private static MemoryBlock ToMemoryBlock(FwdefXmlFirmwareConfigurationMemoryBankMemoryBlockEntity fwdefBlock, FwdefXmlFirmwareConfigurationParameterSetEntity[] parameterSetCollection, FwdefXmlFirmwareConfigurationTemplateEntity[] templateCollection)
        {
            // On duplicate parameter-set ids the first match wins.
            FwdefXmlFirmwareConfigurationParameterSetEntity parameterSet = parameterSetCollection.FirstOrDefault(ps => ps.Id == fwdefBlock.ParameterSetRef.Id);
            List<FirmwareParameter> parameters = new List<FirmwareParameter>();
            uint bitsPerWord = 0;

            if (parameterSet != null)
            {
                bitsPerWord = parameterSet.BitsPerWord;
                parameters = ToFirmwareParameterList(parameterSet, templateCollection); 
            }

            return new MemoryBlock
            {
                Name = fwdefBlock.Id,
                Parameters = parameters,
                BitsPerWord = bitsPerWord,
                Offset = fwdefBlock.Address,
                SizeInWords = CalculateSizeInWords(parameterSet),
                IsBigEndian = IsBigEndian(fwdefBlock.ByteOrder, parameterSet)
            };
        }

        /// <summary>
        /// A null Items array yields an empty list. Cast throws InvalidCastException if an item is
        /// not an FwdefXmlFirmwareParameterBase.
        /// </summary>
        private static List<FirmwareParameter> ToFirmwareParameterList(FwdefXmlFirmwareConfigurationParameterSetEntity parameterSet, FwdefXmlFirmwareConfigurationTemplateEntity[] templateCollection)
        {
            if (parameterSet.ParameterCollection.Items == null)
            {
                return new List<FirmwareParameter>();
            }

            return parameterSet.ParameterCollection.Items.Cast<FwdefXmlFirmwareParameterBase>().Select(param => ToFirmwareParameter(param, templateCollection)).ToList();
        }

        /// <summary>
        /// Finds the parameter's template by id (first match). Its format specifier supplies
        /// fractional, sign and integer bits, each 0 when no template matches.
        /// </summary>
        private static FirmwareParameter ToFirmwareParameter(FwdefXmlFirmwareParameterBase fwdefParameter, FwdefXmlFirmwareConfigurationTemplateEntity[] templateCollection)
        {
            FwdefXmlFirmwareConfigurationTemplateEntity template = templateCollection.FirstOrDefault(t => t.Id == fwdefParameter.TemplateRef.Id);
            byte fractionalBits = 0;
            // With a null template the lifted comparison is false, so fractional bits stay 0.
            if (template?.FormatSpecifier.FractionalBits > 0)
            {
                fractionalBits = template.FormatSpecifier.FractionalBits;
            }

            // See PR1447
            FirmwareParameter parameter = new FirmwareParameter
            {
                Name = fwdefParameter.Id,
                FractionalBits = fractionalBits,
                WordOffset = fwdefParameter.Address,
                TranslatorName = fwdefParameter.TranslatorRef.Id,
                Elements = CompileElements(fwdefParameter, template),
                SignBits = template?.FormatSpecifier.SignBits ?? 0,
                IntegerBits = template?.FormatSpecifier.IntegerBits ?? 0
            };

            // Runs after construction because it may replace TranslatorName and always sets
            // TranslatorData.
            AddTranslatorData(parameter, fwdefParameter.PropertyCollection, fwdefParameter.TranslatorType, fwdefParameter.Scale);

            return parameter;
        }

        /// <summary>
        /// Builds one element per per-element setting. Each element starts from the parameter's
        /// default settings and then applies its own Min, Max, Default or ScaleFactor overrides.
        /// Min, Max and Default must come from somewhere, or InvalidOperationException is thrown.
        /// </summary>
        private static List<ParameterElement> CompileElements(FwdefXmlFirmwareParameterBase fwdefParameter, FwdefXmlFirmwareConfigurationTemplateEntity template)
        {
            // Ensure the scale factor containing dictionary has the default scale factor to apply in case not overridden.
            Dictionary<string, double> setting = new Dictionary<string, double>(4){{ "ScaleFactor", 1 }};

            // A later default with the same Id overwrites an earlier one. Each value is converted
            // by ConvertValue, so "true" becomes 1.
            foreach (FwdefXmlParameterDefaultSettingEntity defaultParam in fwdefParameter.SettingCollection.DefaultSettings.Items)
            {
                setting[defaultParam.Id] = ConvertValue(defaultParam.Value);
            }

            var elements = new List<ParameterElement>();

            // With no per-element settings the result is empty, whatever defaults were read.
            if (fwdefParameter.SettingCollection.Settings == null)
            {
                return elements;
            }

            // Keyed by template element Index. A duplicate index throws ArgumentException.
            var templateElements = template.ElementCollection.ToDictionary(e => e.Index);
            // These flags are declared outside the loop and never reset. Once any element sets
            // one, it stays set for every later element.
            bool hasMin = false;
            bool hasMax = false;
            bool hasDefault = false;

            foreach (FwdefXmlParameterSettingEntity elementSetting in fwdefParameter.SettingCollection.Settings)
            {
                // Each element starts with the default scale factor, 1 unless overridden by a
                // default setting.
                var element = new ParameterElement
                {
                    ScaleFactor = setting["ScaleFactor"]
                };

                if (setting.ContainsKey("Min"))
                {
                    hasMin = true;
                    element.Min = setting["Min"];
                }

                if (setting.ContainsKey("Max"))
                {
                    hasMax = true;
                    element.Max = setting["Max"];
                }

                if (setting.ContainsKey("Default"))
                {
                    hasDefault = true;
                    element.Default = setting["Default"];
                }

                ushort index = elementSetting.Index;
                // An element with no matching template index keeps the default Mask and Offset.
                // The template offset is parsed as an invariant-culture unsigned integer and
                // throws FormatException on non-numeric text.
                if (templateElements.ContainsKey(index))
                {
                    element.Mask = templateElements[index].Mask;
                    element.Offset = uint.Parse(templateElements[index].Offset, CultureInfo.InvariantCulture);
                }

                elements.Add(element);

                // The continue also skips the Min/Max/Default checks below for this element.
                if (elementSetting.Items == null)
                {
                    continue;
                }

                foreach (FwdefXmlParameterDefaultSettingEntity localSetting in elementSetting.Items)
                {
                    double elementValue = ConvertValue(localSetting.Value);

                    // Setting ids other than these four are ignored.
                    switch (localSetting.Id)
                    {
                        case "Min":
                            hasMin = true;
                            element.Min = elementValue;
                            break;
                        case "Max":
                            hasMax = true;
                            element.Max = elementValue;
                            break;
                        case "Default":
                            hasDefault = true;
                            element.Default = elementValue;
                            break;
                        case "ScaleFactor":
                            element.ScaleFactor = elementValue;
                            break;
                    }
                }

                // Checked after overrides, so a value present in either the defaults or this
                // element's own settings satisfies the requirement.
                if (!hasMin)
                {
                    throw new InvalidOperationException("Missing required 'Min' parameter element.");
                }

                if (!hasMax)
                {
                    throw new InvalidOperationException("Missing required 'Max' parameter element.");
                }

                if (!hasDefault)
                {
                    throw new InvalidOperationException("Missing required 'Default' parameter element.");
                }
            }

            return elements;
        }

        /// <summary>
        /// "true" or "false" (bool.TryParse ignores case) map to 1 or 0. Anything else is parsed as
        /// an invariant-culture double, e.g. "0.5" gives 0.5, while "1,5" throws FormatException.
        /// </summary>
        private static double ConvertValue(string value)
        {
            bool boolValue;

            if (bool.TryParse(value, out boolValue))
            {
                return boolValue ? 1 : 0;
            }

            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The block's own byte order wins, then the parameter set's. With neither, the block is
        /// little-endian.
        /// </summary>
        private static bool IsBigEndian(FwdefXmlByteOrder? byteOrder, FwdefXmlFirmwareConfigurationParameterSetEntity parameterSet)
        {
            if (byteOrder.HasValue)
            {
                return byteOrder.Value == FwdefXmlByteOrder.BigEndian;
            }

            if (parameterSet != null && parameterSet.ByteOrder.HasValue)
            {
                return parameterSet.ByteOrder.Value == FwdefXmlByteOrder.BigEndian;
            }

            return false;
        }

        /// <summary>
        /// Returns the parameter set's Size, or 0 when no set was found.
        /// </summary>
        private static uint CalculateSizeInWords(FwdefXmlFirmwareConfigurationParameterSetEntity parameterSet)
        {
            uint sizeInWords = 0;

            if (parameterSet != null)
            {
                sizeInWords += parameterSet.Size;
            }

            return sizeInWords;
        }

        /// <summary>
        /// Reads the recognised properties from each entity's first value, converting with the
        /// invariant culture. Some are collected into translatorProperties, ReadOnly also sets
        /// IsReadOnly, and PC_Scale and TranslatorScaleFactor feed the scale values. Unrecognised
        /// ids are ignored. A repeated collected id makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static void AddTranslatorData(FirmwareParameter parameter, FwdefXmlPropertyCollectionPropertyEntity[] properties, string translatorType, double scale = 0.0)
        {
            double translatorScaleFactor = 0;
            double pcScale = 1; // Set the default PC scale factor.
            var translatorProperties = new Dictionary<string, object>();

            foreach (FwdefXmlPropertyCollectionPropertyEntity entity in properties)
            {
                if (entity.Id == "SignBitAssumed")
                {
                    bool signBitAssumed = Convert.ToBoolean(entity.Value[0], CultureInfo.InvariantCulture);
                    translatorProperties.Add(entity.Id, signBitAssumed);
                }
                else if (entity.Id == "ReadOnly")
                {
                    bool readOnly = Convert.ToBoolean(entity.Value[0], CultureInfo.InvariantCulture);
                    parameter.IsReadOnly = readOnly;
                    translatorProperties.Add(entity.Id, readOnly);
                }
                else if (entity.Id == "Intercept")
                {
                    translatorProperties.Add(entity.Id, Convert.ToDouble(entity.Value[0], CultureInfo.InvariantCulture));
                }
                else if (entity.Id == "BlockSize" || entity.Id == "DecimationFactor")
                {
                    translatorProperties.Add(entity.Id, Convert.ToInt32(entity.Value[0], CultureInfo.InvariantCulture));
                }
                else if (entity.Id == "SampleFrequency")
                {
                    translatorProperties.Add(entity.Id, Convert.ToUInt32(entity.Value[0], CultureInfo.InvariantCulture));
                }
                else if (entity.Id == "PC_Scale")
                {
                    pcScale = Convert.ToDouble(entity.Value[0], CultureInfo.InvariantCulture);
                }
                else if (entity.Id == "TranslatorScaleFactor")
                {
                    translatorScaleFactor = Convert.ToDouble(entity.Value[0], CultureInfo.InvariantCulture);
                }
            }

            // Scale is multiplied only when both values are non-zero. For example, scale 2 with
            // factor 0.5 gives 1, and a factor of 0 leaves 2 unchanged.
            if ((scale != 0) && (translatorScaleFactor != 0))
            {
                scale *= translatorScaleFactor;
            }

            // This one name is rewritten to its underscore form before the legacy lookup below, so
            // the lookup compares against the rewritten name.
            if (parameter.TranslatorName == "TuberToDecibelPlus24.0824")
            {
                parameter.TranslatorName = "TuberToDecibelPlus24_0824";
            }

            // See: CDT20849
            // Based on feedback from BSP: if a translator is deprecated, the parameter is written as BTE and used that way. 
            // Meaning if translator is deprecated, make sure to serialize the translator "Properties" as the parameter "TranslatorProperties"
            ITranslator legTranslator = LegacyTranslators.FirstOrDefault(legacyTrans => legacyTrans.Name == parameter.TranslatorName && legacyTrans.TranslatorType.Name == translatorType);
            // A legacy translator matches on both name and translator type. Its "Implementation"
            // property becomes the parameter's translator name, and a copy of its properties
            // replaces the ones collected above. The indexer throws KeyNotFoundException if that
            // property is absent.
            if (legTranslator != null)
            {
                var propcollection = new Dictionary<string, object>(legTranslator.Properties);
                parameter.TranslatorName = propcollection["Implementation"].ToString();
                parameter.TranslatorData = new TranslatorData
                {
                    TranslatorName = propcollection["Implementation"].ToString(),
                    TranslatorType = translatorType,
                    TranslatorProperties = propcollection
                };
            }
            else
            {
                parameter.TranslatorData = new TranslatorData
                {
                    TranslatorName = parameter.TranslatorName,
                    TranslatorType = translatorType,
                    TranslatorProperties = translatorProperties
                };
            }
            // Written last in both branches, so these two keys overwrite any same-named property
            // that was copied or collected.
            parameter.TranslatorData.TranslatorProperties["Scale"] = scale;
            parameter.TranslatorData.TranslatorProperties["PC_Scale"] = pcScale;
        }

        /// <summary>
        /// Static cache shared by every instance. It is filled from TranslatorFactory on first
        /// access and reused afterwards.
        /// </summary>
        private static IEnumerable<ITranslator> _legacyTranslators;
        private static IEnumerable<ITranslator> LegacyTranslators => _legacyTranslators ?? (_legacyTranslators = TranslatorFactory.CreateLegacyTranslators());
    }
}
