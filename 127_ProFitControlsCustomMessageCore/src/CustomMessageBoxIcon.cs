namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Member names are matched as strings by the XAML DataTrigger values, so they must stay
    /// unchanged.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum CustomMessageBoxIcon
    {
        None,
        Asterisk,
        Error,
        Exclamation,
        Hand,
        Information,
        Question,
        Stop,
        Warning,

        // 052: members the MVC controllers and models name
        BadOperation,
        Checkmark,

        // 042: members the main application's dialogs and prompts name
        Critical,
        CMB_INFORMATION,
        Alert,

        // 042 Commands/Directors: names the commands and directors use
        Battery_20 = 9,

        // 015: members the PatientBase screens name
        ProFit = 14,
        Success = 15,
    }
}
