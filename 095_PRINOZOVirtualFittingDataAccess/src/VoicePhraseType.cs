namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Types of voice phrases, read by their NAME in VOICE_PHRASE_TYPE (members callers use).
    /// </summary>
    public enum VoicePhraseType
    {
        NumberOfProgramsAvailableForSwitching,
        PhonePrefix,
        MuteOnOff,
        ShutDownModeWarning,
        SelfCheckPass,
        SelfCheckFail,
        SelectableVolumeControlTone,
        LowBattery,
        PowerOn
    }
}
