/*
 * Values name the kinds of function a configuration user control can take, from volume and memory
 * through streaming, alerts, assistants and offline mode.
 */
namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    /// <summary>
    /// Determines the category of a given ConfigurationUserControl
    /// </summary>
    public enum UserControlCategory
    {
        /// <summary>
        /// As the first member, Disabled is the default value of any unset field of this type.
        /// </summary>
        Disabled,
        Volume,
        Memory,
        Tinnitus,
        Balance,
        Mute,
        PowerOff,
        AccessoryStream,
        AccessoryVolume,
        ManualAlert,
        PersonalVoiceAssistant,
        TuningAssistant,
        OfflineMode
    }
}
