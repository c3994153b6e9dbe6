/*
 * Checks and rewrites voice indicator phrases kept in a named EEPROM memory block, using SSI
 * commands and parameter access. ValidatePhrasesAsync reads the phrase address table, has the
 * device checksum each phrase's EEPROM range and compares that with a checksum computed locally on
 * the zero-padded expected bytes. WritePhrasesAsync reads the address, length, id and speech data
 * tables and lays each phrase into a copy of the speech data. Indexes 0-3 get fixed slots of
 * MaxBlockSizeOfMemoryPhrase bytes and higher indexes are packed after the fourth slot. It then
 * writes all four tables back together and can commit them. Both paths depend on the EEPROM bank
 * given to the constructor and on the block address plus table addresses matching the device
 * layout.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using YAXLib;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    /// <summary>
    /// SSI implementation of the indicator phrase parameter changing making mode changes to phrase definition block
    /// </summary>
    public class IndicatorPhraseParameterProviderSsi : IndicatorPhraseParameterProviderBase
    {
        /// <summary>
        /// Exact name GetVoiceIndicatorMemoryBlock looks for in the EEPROM bank; if no block has
        /// this name, that lookup throws.
        /// </summary>
        private const string IndicatorPhraseBlockName = "EEPROM_VoiceIndicatorCompressedData";
        private readonly MemoryBank _eepromBank;


        #region Needed by base classes

        /// <summary>
        /// Not set by the constructor but marked as a dependency, so it must be supplied before
        /// ValidatePhrasesAsync runs, because that method asks the device for checksums through it.
        /// </summary>
        [NeedsDependency]
        private readonly ICalculateChecksumCommand _calculateChecksumCommand;

        #endregion

        /// <summary>
        /// Fixes the base language to SsiLanguage_Reserved4; a null eepromBank is rejected at once.
        /// </summary>
        public IndicatorPhraseParameterProviderSsi(
            [NotNull] IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider,
            [NotNull] MemoryBank eepromBank
        ) : base(indicatorPhraseParameterIdentifierProvider, VoicePhraseGeneration.SsiLanguage_Reserved4)
        {
            _eepromBank = eepromBank.ThrowIfNull(nameof(eepromBank));
        }


        #region Voice Indicator specific implementations

        /// <summary>
        /// Stops at the first phrase whose checksums differ and reports only that index; when every
        /// phrase matches it returns (true, null), so callers must not enumerate InvalidIndexes on
        /// success.
        /// </summary>
        public override async Task<(bool IsValid, IEnumerable<int> InvalidIndexes)> ValidatePhrasesAsync(
            IReadOnlyDictionary<int, IVoicePhrase> expectedPresetPhrases,
            IVoicePhrase expectedLowBatteryPhrase,
            IVoicePhrase expectedEmergencyManagementAlertSentPhrase,
            IVoicePhrase expectedEmergencyManagementAlertDeliveredPhrase,
            IVoicePhrase expectedEmergencyManagementAlertCanceledPhrase,
            IVoicePhrase emergencyManagementAlertFailurePhrase,
            IVoicePhrase volumeControlDefaultVolumePhrase,
            IVoicePhrase volumeControlMaximumVolumePhrase,
            IVoicePhrase volumeControlMinimumVolumePhrase,
            IVoicePhrase volumeControlLouderPhrase,
            IVoicePhrase volumeControlSofterPhrase,
            IVoicePhrase phoneLeftBehindPhrase
        )
        {
            // Resolved before any parameter reads, so a firmware definition without the block
            // fails before device traffic.
            var indicatorPhrasesMemoryBlock = GetVoiceIndicatorMemoryBlock();

            var membersToGet = new[]
            {
                IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier,
                IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier,
                IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier
            };

            var parameterValueResults = await ParameterAccess.ReadValuesAsync(membersToGet).ConfigureAwait(false);

            // Address entries are offsets inside the voice block, not absolute EEPROM addresses;
            // the block Offset is added when the checksum is requested.
            var validPhraseAddresses = (List<int>) parameterValueResults[
                IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier];

            // The base helper merges all phrase arguments into the index-to-phrase map the loop
            // walks.
            var indexToPhrase = CreatePhrasesDictionary(
                expectedPresetPhrases,
                expectedLowBatteryPhrase,
                expectedEmergencyManagementAlertSentPhrase,
                expectedEmergencyManagementAlertDeliveredPhrase,
                expectedEmergencyManagementAlertCanceledPhrase,
                emergencyManagementAlertFailurePhrase,
                volumeControlDefaultVolumePhrase,
                volumeControlMaximumVolumePhrase,
                volumeControlMinimumVolumePhrase,
                volumeControlLouderPhrase,
                volumeControlSofterPhrase,
                phoneLeftBehindPhrase);

            foreach (var item in indexToPhrase)
            {
                var @index = item.Key;
                var @expectedPhrase = item.Value;

                // Determine how many bytes of the memory block represent the phrase audio data in the firmware.
                var numBytesInBlockForPhrase = MaxBlockSizeOfMemoryPhrase;

                // For all indexes other than 0-3 the amount of memory in the vi speech block allocated to
                // each phrase is not restricted. 0-3 are presets, so they must be within a 512b boundary.
                if (index > 3)
                {
                    // A non-preset is compared over exactly its own size, while a preset is
                    // compared over its whole slot; with a 512-byte slot, a 300-byte preset
                    // compares 512 bytes, the last 212 expected to be zero.
                    numBytesInBlockForPhrase = item.Value.PhraseDataSizeInBytes;
                }

                // New arrays start zeroed, which gives the same padding WritePhrasesAsync stores
                // after a short preset; phrase data longer than the slot makes Array.Copy throw.
                var expectedPhraseDataCopyArray = new byte[numBytesInBlockForPhrase];
                Array.Copy(
                    expectedPhrase.PhraseData.AsArray(),
                    0,
                    expectedPhraseDataCopyArray,
                    0,
                    expectedPhrase.PhraseData.Count);

                // Absolute EEPROM address is block Offset plus the table entry for this index,
                // over the same byte count as the local buffer.
                int calculatedFirmwareChecksum = _calculateChecksumCommand.CalculateChecksum(
                    Common.Parameters.MemoryModel.MemoryIdentifier.Eeprom,
                    (int)(@indicatorPhrasesMemoryBlock.Offset + validPhraseAddresses[@index]),
                    numBytesInBlockForPhrase);

                // Uses the block's word size and byte order so the local checksum reads the bytes
                // in the same word layout as the device.
                var endiannessAwareByteArray = new EndiannessAwareByteArray(
                    expectedPhraseDataCopyArray,
                    (int)@indicatorPhrasesMemoryBlock.BytesPerWord,
                    @indicatorPhrasesMemoryBlock.IsBigEndian ? Endianness.BigEndian : Endianness.LittleEndian);

                int userCalculatedXmlChecksum = ChecksumGenerator.Common.GenerateChecksum(endiannessAwareByteArray);

                // Any mismatch ends validation; later phrases are not checked.
                if (calculatedFirmwareChecksum != userCalculatedXmlChecksum)
                {
                    return (false, new List<int> {@index});
                }
            }

            return (true, null);
        }

        /// <summary>
        /// Pass commitWrites false to leave the written values pending so a caller can batch them
        /// with other writes before committing.
        /// </summary>
        protected override async Task WritePhrasesAsync(Dictionary<int, IVoicePhrase> indexToPhrase,
            bool commitWrites = true)
        {
            var membersToGet = new[]
            {
                IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier,
                IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier,
                IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier,
                IndicatorPhraseParameterIdentifierProvider.VoiceDataParameterIdentifier
            };

            var parameterValueResults = await ParameterAccess.ReadValuesAsync(membersToGet).ConfigureAwait(false);

            var validPhraseAddresses = (List<int>) parameterValueResults[
                IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier];
            var validPhraseLengths = (List<int>) parameterValueResults[
                IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier];
            var validPhraseIds = (List<int>) parameterValueResults[
                IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier];
            var currentSpeechData = (EndiannessAwareByteArray) parameterValueResults[
                IndicatorPhraseParameterIdentifierProvider.VoiceDataParameterIdentifier];

            // Starting from a copy of the current speech data keeps the bytes of phrases not in
            // the dictionary unchanged.
            var newSpeechData = currentSpeechData.ToArray();

            // Running write position inside the speech block; it carries over between iterations,
            // so the order in which the dictionary enumerates decides where non-preset phrases
            // land.
            int currentPhraseAddress = 0;

            foreach (var item in indexToPhrase)
            {
                var @index = item.Key;
                var @expectedPhrase = item.Value;

                // The tables read from the device are changed in place; each index must already
                // exist in them, or the indexer throws.
                validPhraseLengths[index] = expectedPhrase.PhraseDataSizeInBytes;
                validPhraseIds[index] = expectedPhrase.PhraseIdentifier;

                // Determine how many bytes of the memory block represent the phrase audio data in the firmware.
                var numBytesInBlockForPhrase = MaxBlockSizeOfMemoryPhrase;

                if (index > 3)
                {
                    // Keeps non-presets from landing in the preset area; with a 512-byte slot, the
                    // first non-preset starts at 2048.
                    if (currentPhraseAddress < 4 * MaxBlockSizeOfMemoryPhrase)
                    {
                        currentPhraseAddress = 4 * MaxBlockSizeOfMemoryPhrase;
                    }

                    // For all indexes other than 0-3 the amount of memory in the vi speech block allocated to
                    // each phrase is not restricted. 0-3 are presets, so they must be within a 512b boundary.
                    numBytesInBlockForPhrase = expectedPhrase.PhraseDataSizeInBytes;
                }
                else
                {
                    // Presets ignore the running position and go to their fixed slot, e.g. index 2
                    // at 1024 with a 512-byte slot.
                    currentPhraseAddress = index * MaxBlockSizeOfMemoryPhrase;
                }

                var expectedPhraseDataArray = new byte[numBytesInBlockForPhrase];

                // Stored before the copy so the address table and the byte layout agree.
                validPhraseAddresses[index] = currentPhraseAddress;

                Array.Copy(
                    expectedPhrase.PhraseData.AsArray(),
                    0,
                    expectedPhraseDataArray,
                    0,
                    expectedPhrase.PhraseData.Count);

                //Make copy of cloned data because the copy is not the actual immutable value in the instrument values
                //that is lost if not copied back in.
                Array.Copy(
                    expectedPhraseDataArray,
                    0,
                    newSpeechData,
                    currentPhraseAddress,
                    expectedPhraseDataArray.Length);

                // Moves past this phrase's space; e.g. a 300-byte phrase written at 2048 puts the
                // next non-preset at 2348.
                currentPhraseAddress += numBytesInBlockForPhrase;
            }

            // The rebuilt speech data keeps the word size and endianness of the array that was
            // read, so only its content changes.
            var indicatorValues = new DigitalInstrumentValues
            {
                [IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier] =
                    validPhraseAddresses,
                [IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier] = validPhraseLengths,
                [IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier] = validPhraseIds,
                [IndicatorPhraseParameterIdentifierProvider.VoiceDataParameterIdentifier] = new EndiannessAwareByteArray(
                    newSpeechData,
                    currentSpeechData.WordSize,
                    currentSpeechData.ArrayEndianness)
            };

            // All four tables go out in one write so addresses, lengths, ids and audio bytes stay
            // consistent.
            ParameterAccess.WriteValues(indicatorValues, MirroredParameterOption.MirrorCommitOnly);

            if (commitWrites)
            {
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }

        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the first EEPROM block whose name matches exactly and throws
        /// InvalidOperationException instead of returning null.
        /// </summary>
        private MemoryBlock GetVoiceIndicatorMemoryBlock()
        {
            var indicatorPhrasesMemoryBlock =
                _eepromBank.MemoryBlocks
                    .FirstOrDefault(x => x.Name == IndicatorPhraseBlockName);


            if (indicatorPhrasesMemoryBlock == null)
            {
                throw new InvalidOperationException(
                    $"The firmware definition does not have an {IndicatorPhraseBlockName} memory block in EEPROM bank. Something is wrong.");
            }

            return indicatorPhrasesMemoryBlock;
        }
        #endregion

    }
}
