/*
 * Declares how a voice language is loaded. Phrase bytes and per-phrase headers are set, sizes and
 * per-channel EEPROM addresses are computed, and headers and data are written, or the language is
 * set to none. The current language is read back through VoiceLanguageIdentifier.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Collections.Generic;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface IVoiceLanguageParameterProvider
    {
        void Initialize();
        void SetPhraseData(byte[] phraseData);
        void SetPhraseHeader(IList<IVoiceLanguagePhraseHeader> phraseHeaders);
        int AllowedSizeForDataForAllPhrases();
        void SetNewVoiceLanguage(int voiceLanguageIdentifier);
        int VoiceLanguageIdentifier { get; }
        int GetPhraseDataLengthAfterRunningThroughByteToWordTranslator(int phraseDataSizeInBytes, int channelIndex);
        int GetSpeechSetEEPROMAddress(int offsetInBytes, int channelIndex);
        void WritePhraseHeaderAndData();
        void SetVoiceLanguageToNone();
    }
}
