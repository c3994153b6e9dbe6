using System.Collections.Generic;

namespace PRINOZO.Common.DataAccess.VoiceIndicatorLanguage
{
    /// <summary>
    /// The voice data: the voice sets of a generation, their phrases and the phrase texts.
    /// </summary>
    public interface IVoiceLanguageDataProvider
    {
        IEnumerable<IVoiceSet> GetAvailableVoiceSets(VoicePhraseGeneration voicePhraseGeneration);

        IVoicePhrase GetPhraseData(string masterVoicePhrase, int voiceSetId);

        IVoicePhrase GetPhraseData(int voicePhraseId);

        IVoiceSet GetCurrentVoiceSet(int voiceSetId);

        IReadOnlyList<IVoicePhrase> GetVoicePhraseList(int voiceSetId);

        string GetVoicePhraseText(int voicePhraseId);

        string GetVoicePhraseAsEnglishMaleText(int voicePhraseId, VoicePhraseGeneration voicePhraseGeneration);

        IList<string> CreateProfessionalPresetNames(int[] voicePhraseIds, int[] environmentIds);
    }
}
