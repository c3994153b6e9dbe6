namespace ProFit.Application.FittingViews.Reports.DeviceGuide;

/// <summary>
/// Represents currently used localizable header section of <see cref="LevelSectionViewModel"/> section of <see cref="LevelsAndAccessoriesReportPageTemplateSelector"/> Device Guide report.
/// </summary>
public enum LevelSectionType
{
    /// <summary>
    /// Each value picks the localizable header of a level section in the device guide.
    /// </summary>
    Volume,
    Tinnitus,
    Balance,
    Mute,
    PowerOff,
    AccessoryStream,
    AccessoryVolume,
    PersonalVoiceAssistant,
    TuningAssistant,
    OfflineMode,
}
