namespace PRINOZO.Common.DataAccess.VoiceIndicatorLanguage
{
    /// <summary>
    /// The platform generation a voice set is made for; the value is the generation id of the
    /// voice data (VOICE_SET_PLATFORM_GENERATION_ID) and the name its NAME. Zero is no generation.
    /// </summary>
    public enum VoicePhraseGeneration
    {
        SHRILL_85ms_19200Hz = 1,
        Gen2 = 2,
        StageTwo = 3,
        SsiLanguage_Reserved4 = 4,

        // 054 (pre-napa speech language loading): the generation its voice sets carry.
        UpdateVoiceSet = 5,
    }
}
