/*
 * Stages voice language phrase headers and wave data into one batch of digital parameter values,
 * and manages the active speech set identifier. SetPhraseData and SetPhraseHeader only add to the
 * pending batch. Nothing reaches the device until WritePhraseHeaderAndData writes and commits that
 * batch, and Initialize discards it. SetNewVoiceLanguage and SetVoiceLanguageToNone write and
 * commit the identifier immediately. The two Get helpers write one array slot without committing
 * and then read back the value the parameter layer holds for that slot.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class VoiceLanguageParameterProvider : IVoiceLanguageParameterProvider
    {
        [NeedsDependency]
        private IDigitalParameterAccess _parameterAccess;

        /// <summary>
        /// This is the pending batch shared by SetPhraseData, SetPhraseHeader and
        /// WritePhraseHeaderAndData. It is replaced by the constructor and by Initialize.
        /// </summary>
        private DigitalInstrumentValues _digitalInstrumentValues;

        public VoiceLanguageParameterProvider()
        {
            _digitalInstrumentValues = new DigitalInstrumentValues();
        }

        public void Initialize()
        {
            // Starting a fresh batch drops everything staged earlier, so Initialize belongs before
            // staging a new language.
            _digitalInstrumentValues = new DigitalInstrumentValues();
        }

        public void SetPhraseData(byte[] phraseData)
        {
            var phraseDataParameterIdentifier = new ParameterIdentifier("EEPROM_VoiceNotificationWaveData");
            // The whole wave data goes under one parameter. AllowedSizeForDataForAllPhrases
            // reports the byte count of this same parameter's minimum value.
            _digitalInstrumentValues.Add(phraseDataParameterIdentifier, phraseData);
        }

        public void SetPhraseHeader(IList<IVoiceLanguagePhraseHeader> phraseHeaders)
        {
            var phraseIdPid = new ParameterIdentifier("SpeechSetSyllabusID");
            // Each array is sized by its parameter's element count and starts zero-filled, so
            // slots that no header covers are written as 0.
            var idPhrase = new int[_parameterAccess.ElementCount(phraseIdPid)];

            var phraseLengthPid = new ParameterIdentifier("SpeechSetSyllabusLengthInBytes");
            var lengthPhrase = new int[_parameterAccess.ElementCount(phraseLengthPid)];

            var cueCorrFactorPid = new ParameterIdentifier("SpeechSetCueCorrFactor");
            var cueCorrFactor = new double[_parameterAccess.ElementCount(cueCorrFactorPid)];

            var phraseAddressPid = new ParameterIdentifier("SpeechSetEEPROMAddressByteOffset");
            var addressPhrase = new int[_parameterAccess.ElementCount(phraseAddressPid)];

            // The foreach casts each item to the concrete VoiceLanguagePhraseHeader, so a header
            // of any other implementing type throws InvalidCastException.
            foreach (VoiceLanguagePhraseHeader phraseHeader in phraseHeaders)
            {
                // The header's key is the array index for all four arrays. A header with key 3
                // fills slot 3 of each array, a key at or beyond the element count throws
                // IndexOutOfRangeException, and of two headers with the same key the later one
                // wins.
                idPhrase[phraseHeader.ChannelAndMappingKeyForVoiceIndicator] = phraseHeader.Id;
                lengthPhrase[phraseHeader.ChannelAndMappingKeyForVoiceIndicator] = phraseHeader.Length;
                cueCorrFactor[phraseHeader.ChannelAndMappingKeyForVoiceIndicator] = phraseHeader.CueCorrectionFactor;
                addressPhrase[phraseHeader.ChannelAndMappingKeyForVoiceIndicator] = phraseHeader.Address;
            }

            _digitalInstrumentValues.Add(phraseIdPid, idPhrase);
            _digitalInstrumentValues.Add(phraseLengthPid, lengthPhrase);
            _digitalInstrumentValues.Add(cueCorrFactorPid, cueCorrFactor);
            _digitalInstrumentValues.Add(phraseAddressPid, addressPhrase);
        }

        public int AllowedSizeForDataForAllPhrases()
        {
            // Returns the element count of the minimum value of the wave data parameter. If that
            // value cannot be obtained, it throws InvalidOperationException instead.
            var allowedSizeForDataForAllPhrases =
                _parameterAccess.TryGetMinValue<EndiannessAwareByteArray>(
                    new ParameterIdentifier(
                        "EEPROM_VoiceNotificationWaveData"), out var byteArray)
                    ? byteArray.Count
                    : throw new InvalidOperationException("Parameter EEPROM_VoiceNotificationWaveData not found.");
            return allowedSizeForDataForAllPhrases;
        }

        public void SetNewVoiceLanguage(int voiceLanguageIdentifier)
        {
            var voiceLanguageId = new ParameterIdentifier("SpeechSetIdentifier");
            var phraseHeaderData = new DigitalInstrumentValues();
            phraseHeaderData.Add(voiceLanguageId, voiceLanguageIdentifier);

            // Unlike the staged batch, the identifier is written and committed at once.
            _parameterAccess.WriteValues(phraseHeaderData, MirroredParameterOption.MirrorToBothWhenAvailable, true);
            _parameterAccess.CommitWrites(true);
        }

        public int VoiceLanguageIdentifier
        {
            get
            {
                var voiceLanguageId = new ParameterIdentifier("SpeechSetIdentifier");
                return _parameterAccess.ReadValue<int>(voiceLanguageId);
            }
        }

        public int GetPhraseDataLengthAfterRunningThroughByteToWordTranslator(int phraseDataSizeInBytes, int channelIndex)
        {
            var phraseHeaderData = new DigitalInstrumentValues();
            var phrasePayloadSizeId = new ParameterIdentifier("SpeechSetSyllabusLengthInBytes");
            var phraseSizes = new int[_parameterAccess.ElementCount(phrasePayloadSizeId)];
            // Only the slot at channelIndex carries the size, and every other slot is written as
            // 0. channelIndex must be below the element count.
            phraseSizes[channelIndex] = phraseDataSizeInBytes;

            phraseHeaderData.Add(phrasePayloadSizeId, phraseSizes);

            // The write is not committed here. The return value is the list entry read back for
            // the same slot after the write.
            _parameterAccess.WriteValues(phraseHeaderData, MirroredParameterOption.MirrorToBothWhenAvailable, true);

            return _parameterAccess.ReadValue<List<int>>(phrasePayloadSizeId)[channelIndex];
        }

        public int GetSpeechSetEEPROMAddress(int offsetInBytes, int channelIndex)
        {
            var phraseHeaderData = new DigitalInstrumentValues();
            var phraseOffsetId = new ParameterIdentifier("SpeechSetEEPROMAddressByteOffset");
            var phraseOffsets = new int[_parameterAccess.ElementCount(phraseOffsetId)];
            // The byte offset goes into the offset parameter only, with the other slots set to 0
            // and no commit.
            phraseOffsets[channelIndex] = offsetInBytes;
            phraseHeaderData.Add(phraseOffsetId, phraseOffsets);

            _parameterAccess.WriteValues(phraseHeaderData, MirroredParameterOption.MirrorToBothWhenAvailable, true);

            // The result is read from a different parameter, SpeechSetEEPROMAddress, at the same
            // index, so the value returned is whatever that parameter holds after the offset
            // write.
            var eeAddresses = _parameterAccess.ReadValue<List<int>>(new ParameterIdentifier("SpeechSetEEPROMAddress"));
            return eeAddresses[channelIndex];
        }

        public void WritePhraseHeaderAndData()
        {
            // This is the only place where the staged headers and data reach the device. They are
            // written mirrored and then committed.
            _parameterAccess.WriteValues(_digitalInstrumentValues, MirroredParameterOption.MirrorToBothWhenAvailable, true);
            _parameterAccess.CommitWrites(true);
        }

        public void SetVoiceLanguageToNone()
        {
            var voiceLanguageId = new ParameterIdentifier("SpeechSetIdentifier");
            var phraseHeaderData = new DigitalInstrumentValues();
            // Writing 0 as the speech set identifier is how the voice language is cleared, and it
            // is committed right away.
            phraseHeaderData.Add(voiceLanguageId, 0);

            _parameterAccess.WriteValues(phraseHeaderData, MirroredParameterOption.MirrorToBothWhenAvailable, true);
            _parameterAccess.CommitWrites(true);
        }
    }
}
