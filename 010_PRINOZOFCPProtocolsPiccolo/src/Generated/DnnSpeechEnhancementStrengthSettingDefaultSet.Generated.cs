/*
 * Codes speech enhancement strength as 0 to 2, where 0 turns it off.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DnnSpeechEnhancementStrengthSettingDefaultSet
    {
        DnnSpeechEnhancementStrengthOff = 0,
        DnnSpeechEnhancementStrength1 = 1,
        DnnSpeechEnhancementStrength2 = 2,
    }
}
