namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading
{
    /// <summary>
    /// The acoustic environment of an edge mode custom preset, as its upgrader reads the acoustic environment
    /// identifier a custom preset carries; the member name begins the adaptive tuning context name of the preset.
    /// </summary>
    public enum EdgeModeAcousticEnvironmentId
    {
        Listening,
        Undefined2
    }
}
