/*
 * Treats Normal and Borderline audiogram candidacy as qualifying for frequency translation; None
 * and any other enum value, including undefined ones, return false.
 */
namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling
{
    public static class FrequencyTranslationAudiogramCandidacyExtensions
    {
        public static bool IsFrequencyTranslationCandidate(this FrequencyTranslationAudiogramCandidacy frequencyTranslationAudiogramCandidacy)
        {
            switch (frequencyTranslationAudiogramCandidacy)
            {
                case FrequencyTranslationAudiogramCandidacy.Normal:
                case FrequencyTranslationAudiogramCandidacy.Borderline:
                    return true;
                default:
                    return false;
            }
        }
    }
}
