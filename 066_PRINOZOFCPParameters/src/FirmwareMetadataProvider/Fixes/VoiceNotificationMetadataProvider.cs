/*
 * Wraps another metadata provider and adds derived parameters to the EEPROM bank. These parameters
 * give voice notification addresses as offsets relative to a data block, and in one layout they
 * also give a syllabus length in bytes. GetFirmwareMetadata passes the wrapped provider's metadata
 * through SetupMetadataForPreNapaVoiceNotification and then
 * SetupMetadataForPostNapaVoiceNotification. Each step finds its blocks and parameters by name,
 * ignoring case, and returns early when a required piece is missing or its derived address
 * parameter already exists. Every source parameter is kept, and a converted copy is appended
 * beside it on the same metadata object.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Translator;

namespace PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes
{
    /// <summary>
    /// Holds no state apart from the wrapped provider. Both fixes are static and touch only the
    /// metadata passed to them, so one instance can serve any number of calls.
    /// </summary>
    public class VoiceNotificationMetadataProvider : IFirmwareMetadataProvider
    {
        private readonly IFirmwareMetadataProvider _wrapped;

        /// <summary>
        /// Stores the provider whose metadata gets patched. Nothing is fetched until
        /// GetFirmwareMetadata runs.
        /// </summary>
        public VoiceNotificationMetadataProvider(IFirmwareMetadataProvider wrapped)
        {
            _wrapped = wrapped;
        }

        /// <inheritdoc cref="IFirmwareMetadataProvider.GetFirmwareMetadata" />
        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            // No version check is made here, unlike the Bluetooth fix. Whether to patch is decided
            // only from which blocks and parameters are present.
            var metadata = _wrapped.GetFirmwareMetadata(firmwareConfig, logger);
            // The inner call runs first. The two steps search for different blocks
            // (VoiceNotification names versus VoiceIndicator names), so the first step's additions
            // do not change what the second one finds. Both steps return the same object.
            return SetupMetadataForPostNapaVoiceNotification(SetupMetadataForPreNapaVoiceNotification(metadata,
                                                                                                       logger),
                                                             logger);
        }

        /// <summary>
        /// This will translate relative fw metadata definitions into ones that can be properly read from firmware by Pillion/Noah.
        /// This fix is related to voice notification memory structure used for legacy firmware implementations (prior to 9.2.0).
        /// </summary>
        /// <param name="metadata">The firmware metadata to fix.</param>
        /// <param name="logger">The logger.</param>
        private static FirmwareMetadata SetupMetadataForPreNapaVoiceNotification(FirmwareMetadata metadata, ICategorizedLogger logger)
        {
            // start by retrieving all of the relevant platform objects
            var eepromBank = metadata.MemoryBanks.FirstOrDefault(b =>
                                                                     b.Name.Equals("EEPROM", System.StringComparison.OrdinalIgnoreCase));
            // Without an EEPROM bank there is nothing to patch, and the metadata goes back
            // unchanged.
            if (eepromBank == null) {
                return metadata;
            }

            // The directory block is required because it holds both source parameters. Without it,
            // neither fix can run.
            var directoryBlock = eepromBank.MemoryBlocks.FirstOrDefault(b =>
                                                                            b.Name.Equals(
                                                                                          "EEPROM_VoiceNotificationDirectory",
                                                                                          System.StringComparison.
                                                                                              OrdinalIgnoreCase));
            if (directoryBlock == null) {
                return metadata;
            }

            // Optional here: if the wave data block is missing, only the address fix is skipped,
            // and the syllabus fix below can still run.
            var waveDataBlock = eepromBank.MemoryBlocks.FirstOrDefault(b =>
                                                                           b.Name.Equals(
                                                                                         "EEPROM_VoiceNotificationWaveData",
                                                                                         System.StringComparison.
                                                                                             OrdinalIgnoreCase));

            // Source for the address fix. A null value skips only that fix.
            var offsetParam = directoryBlock.Parameters.FirstOrDefault(p =>
                                                                           p.Name.Equals("SpeechSetEEPROMAddress",
                                                                                         System.StringComparison.
                                                                                             OrdinalIgnoreCase));
            // This lookup uses the same name as directoryBlock and so returns the same block. The
            // syllabus parameter and its derived copy therefore both sit in the directory block.
            var syllabusBlock = eepromBank.MemoryBlocks.FirstOrDefault(b =>
                                                                           b.Name.Equals(
                                                                                         "EEPROM_VoiceNotificationDirectory",
                                                                                         System.StringComparison.
                                                                                             OrdinalIgnoreCase));
            // Read from directoryBlock, which is the same object as syllabusBlock.
            var syllabusParam = directoryBlock.Parameters.FirstOrDefault(p =>
                                                                            p.Name.Equals("SpeechSetSyllabusLength",
                                                                                          System.StringComparison.
                                                                                              OrdinalIgnoreCase));

            // check if this firmware metadata requires this fixup by checking for the existence of a related parameter
            var addrOffsetParam = offsetParam?.ToString() + "ByteOffset";
            // The guard name is offsetParam's ToString result plus "ByteOffset". When offsetParam
            // is null, the ?. gives null and the concatenation yields just "ByteOffset". A match
            // on any directory parameter, ignoring case, treats the fix as already done. Only this
            // address name is tested, never the InBytes name.
            if (directoryBlock.Parameters.Any(p => p.Name.Equals(addrOffsetParam, System.StringComparison.OrdinalIgnoreCase))) {
                // Returning here also skips the syllabus fix, even though its derived parameter
                // was not looked for.
                return metadata;
            }

            // Logged once the guard passes, even when neither fix below finds all of its inputs.
            logger.Debug("Performing Voice Notification fixes to firmware metadata.");

            // fix the address offset
            if (waveDataBlock != null && offsetParam != null) {
                // Built from the wave data block's offset and the bank's word size. The same two
                // values are stored under "Base Address" and "Bytes Per Word" below, so the
                // converted limits agree with the translator declared on the new parameter.
                var translator = new RelativeAddressTranslator(waveDataBlock.Offset, eepromBank.WordSize);

                // Each element's Mask, Offset and ScaleFactor are copied unchanged, while Default,
                // Min and Max go through DspToParam. Bit widths, word offset, read-only flag and
                // type come from the source. The copy therefore sits at the same word offset in
                // the same block as the source but is read through the relative address
                // translator.
                var newParam = new FirmwareParameter
                               {
                                   Elements = new List<ParameterElement>(offsetParam.Elements.Select(e =>
                                                                                                     new ParameterElement
                                                                                                     {
                                                                                                         Mask = e.Mask,
                                                                                                         Offset = e.Offset,
                                                                                                         Default =
                                                                                                             translator.DspToParam(e.Default),
                                                                                                         Min =
                                                                                                             translator.DspToParam(e.Min),
                                                                                                         Max =
                                                                                                             translator.DspToParam(e.Max),
                                                                                                         ScaleFactor =
                                                                                                             e.ScaleFactor
                                                                                                     })),
                                   FractionalBits = offsetParam.FractionalBits,
                                   IntegerBits = offsetParam.IntegerBits,
                                   SignBits = offsetParam.SignBits,
                                   Name = offsetParam.Name + "ByteOffset", // appending name with ByteOffset for default scenario
                                   WordOffset = offsetParam.WordOffset,
                                   IsReadOnly = offsetParam.IsReadOnly,
                                   ParameterType = offsetParam.ParameterType,
                                   TranslatorData = new TranslatorData
                                                    {
                                                        TranslatorName = "RelativeAddressTranslator",
                                                        TranslatorType = "UInt32",
                                                        TranslatorProperties = new Dictionary<string, object>
                                                                               {
                                                                                   {"Base Address", waveDataBlock.Offset},
                                                                                   {"Bytes Per Word", eepromBank.WordSize}
                                                                               }
                                                    }
                               };

                // The source parameter stays in place, and the copy is appended after it with a
                // suffix. For example, SpeechSetEEPROMAddress gains
                // SpeechSetEEPROMAddressByteOffset.
                directoryBlock.Parameters.Add(newParam);
            }


            // fix the syllabus length scaling
            if (syllabusBlock != null && syllabusParam != null) {
                // Bytes per word comes from syllabusBlock.BytesPerWord, not from the bank's
                // WordSize used by the address fix. It is narrowed to byte for
                // ByteToWordTranslator.
                var translator = new ByteToWordTranslator((byte) syllabusBlock.BytesPerWord);

                // Built like the address copy: masks, offsets and scale factors are kept, and the
                // limits are converted by this translator. The TranslatorData stores the same byte
                // value that was passed to the constructor.
                var newParam = new FirmwareParameter
                               {
                                   Elements = new List<ParameterElement>(syllabusParam.Elements.Select(e =>
                                                                                                       new ParameterElement
                                                                                                       {
                                                                                                           Mask = e.Mask,
                                                                                                           Offset = e.Offset,
                                                                                                           Default =
                                                                                                               translator.DspToParam(e.Default),
                                                                                                           Min =
                                                                                                               translator.DspToParam(e.Min),
                                                                                                           Max =
                                                                                                               translator.DspToParam(e.Max),
                                                                                                           ScaleFactor =
                                                                                                               e.ScaleFactor
                                                                                                       })),
                                   FractionalBits = syllabusParam.FractionalBits,
                                   IntegerBits = syllabusParam.IntegerBits,
                                   SignBits = syllabusParam.SignBits,
                                   Name = syllabusParam.Name + "InBytes", // appending name with InBytes for default scenario
                                   WordOffset = syllabusParam.WordOffset,
                                   IsReadOnly = syllabusParam.IsReadOnly,
                                   ParameterType = syllabusParam.ParameterType,
                                   TranslatorData = new TranslatorData
                                                    {
                                                        TranslatorName = "ByteToWordTranslator",
                                                        TranslatorType = "UInt32",
                                                        TranslatorProperties = new Dictionary<string, object>
                                                                               {
                                                                                   {
                                                                                       "Bytes Per Word",
                                                                                       (byte) syllabusBlock.BytesPerWord
                                                                                   }
                                                                               }
                                                    }
                               };

                // Appended as SpeechSetSyllabusLengthInBytes beside the source. Because
                // syllabusBlock is directoryBlock, this is the same list the ByteOffset guard
                // searches.
                syllabusBlock.Parameters.Add(newParam);
            }

            // Reached whether none, one or both derived parameters were added.
            return metadata;
        }

        /// <summary>
        /// This will translate relative fw metadata definitions into ones that can be properly read from firmware by Pillion/Noah.
        /// This fix is related to voice notification memory structure used for post-legacy firmware implementations (from 9.2.0 onwards).
        /// </summary>
        /// <param name="metadata">The firmware metadata to fix.</param>
        /// <param name="logger">The logger.</param>
        private static FirmwareMetadata SetupMetadataForPostNapaVoiceNotification(FirmwareMetadata metadata, ICategorizedLogger logger)
        {
            // start by retrieving all of the relevant platform objects
            var eepromBank = metadata.MemoryBanks.FirstOrDefault(b =>
                                                                     b.Name.Equals("EEPROM", System.StringComparison.OrdinalIgnoreCase));
            // Uses the same EEPROM lookup as the older step but different blocks, so this step
            // does not depend on what the older step did.
            if (eepromBank == null) {
                return metadata;
            }

            // Supplies the base address. Unlike the older step's wave data block, this block is
            // required, and if it is missing the method returns before anything is logged.
            var dataBlock = eepromBank.MemoryBlocks.FirstOrDefault(b =>
                                                                           b.Name.Equals(
                                                                                         "EEPROM_VoiceIndicatorCompressedData",
                                                                                         System.StringComparison.OrdinalIgnoreCase));
            if (dataBlock == null) {
                return metadata;
            }

            // This block holds both the source IndicatorAddress parameter and the derived copy
            // added below.
            var directoryBlock = eepromBank.MemoryBlocks.FirstOrDefault(b =>
                                                                            b.Name.Equals(
                                                                                          "EEPROM_VoiceIndicatorSpecifications",
                                                                                          System.StringComparison.
                                                                                              OrdinalIgnoreCase));
            if (directoryBlock == null) {
                return metadata;
            }

            // May be null. The guard below still runs, and a null source skips only the add.
            var offsetParam = directoryBlock.Parameters.FirstOrDefault(p =>
                                                                           p.Name.Equals("IndicatorAddress", System.StringComparison.OrdinalIgnoreCase));

            // check if this firmware metadata requires this fixup by checking for the existence of a related parameter
            if (directoryBlock.Parameters.Any(p => p.Name.Equals("IndicatorAddressByteOffset", System.StringComparison.OrdinalIgnoreCase))) {
                // The guard tests the same fixed name the add below uses. A second pass over the
                // same metadata returns here and never adds a second copy.
                return metadata;
            }

            // As in the older step, this is logged even when offsetParam is null and nothing gets
            // added.
            logger.Debug("Performing Voice Notification fixes to firmware metadata.");

            // fix the address offset
            if (offsetParam != null) {
                // The base address is the compressed data block's Offset, and bytes per word is
                // the bank's WordSize. Both values are repeated in the TranslatorData below.
                var translator = new RelativeAddressTranslator(dataBlock.Offset, eepromBank.WordSize);

                // Same copy-and-convert pattern as the older address fix, but the name is always
                // IndicatorAddressByteOffset. It is not the source name plus a suffix, so it does
                // not depend on how IndicatorAddress is cased in the metadata.
                var newParam = new FirmwareParameter
                               {
                                   Elements = new List<ParameterElement>(offsetParam.Elements.Select(e =>
                                                                                                     new ParameterElement
                                                                                                     {
                                                                                                         Mask = e.Mask,
                                                                                                         Offset = e.Offset,
                                                                                                         Default =
                                                                                                             translator.DspToParam(e.Default),
                                                                                                         Min =
                                                                                                             translator.DspToParam(e.Min),
                                                                                                         Max =
                                                                                                             translator.DspToParam(e.Max),
                                                                                                         ScaleFactor =
                                                                                                             e.ScaleFactor
                                                                                                     })),
                                   FractionalBits = offsetParam.FractionalBits,
                                   IntegerBits = offsetParam.IntegerBits,
                                   SignBits = offsetParam.SignBits,
                                   Name = "IndicatorAddressByteOffset",
                                   WordOffset = offsetParam.WordOffset,
                                   IsReadOnly = offsetParam.IsReadOnly,
                                   ParameterType = offsetParam.ParameterType,
                                   TranslatorData = new TranslatorData
                                                    {
                                                        TranslatorName = "RelativeAddressTranslator",
                                                        TranslatorType = "UInt32",
                                                        TranslatorProperties = new Dictionary<string, object>
                                                                               {
                                                                                   {
                                                                                       "Base Address",
                                                                                       dataBlock.Offset
                                                                                   },
                                                                                   {
                                                                                       "Bytes Per Word",
                                                                                       eepromBank.WordSize
                                                                                   }
                                                                               }
                                                    }
                               };

                // Appended to the specifications block next to IndicatorAddress, which stays in
                // place.
                directoryBlock.Parameters.Add(newParam);
            }

            // The same object that came in, whether or not it was changed.
            return metadata;
        }
    }
}
