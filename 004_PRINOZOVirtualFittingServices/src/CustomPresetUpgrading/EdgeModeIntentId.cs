namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading
{
    /// <summary>
    /// The intent of an edge mode custom preset, as its upgrader reads the intent identifier a custom preset
    /// carries; the member name completes the adaptive tuning context name of the preset.
    /// </summary>
    public enum EdgeModeIntentId
    {
        AutoPhone,
        AutoYourVoice
    }
}
