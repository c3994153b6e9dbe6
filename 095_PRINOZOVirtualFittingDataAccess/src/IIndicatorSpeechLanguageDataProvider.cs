using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Voice phrases of the spoken indicators: the phrases of a voice set and the default phrase
    /// of an environment.
    /// </summary>
    public interface IIndicatorSpeechLanguageDataProvider
    {
        bool SpeechDataFileExistsAndCanReadOrWriteAidPhrases();

        ISet<VoicePhraseType> GetPhraseTypes(int voiceSetId);

        VoicePhraseData GetVoicePhraseData(int phraseId);

        VoicePhraseData GetVoicePhraseDataForMasterNameAndVoiceSetId(string masterVoicePhrase, int voiceSetId);

        IndicatorPhrase GetDefaultPhraseForEnvironment(EnvironmentName environment, bool isPiccolo, int presetIndex);

        bool IsDefaultPhrase(IndicatorPhrase phrase);

        IReadOnlyList<IndicatorPhrase> GetExcludedPhrasesForLanguage(IndicatorSpeechLanguage language);
    }
}
