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
        Battery_20 = 14,

        // members the application main part (042) uses
        Caution = 15,
        HearingAidMicrophone = 16,
        Info = 17,
        Pediatric = 18,

        // 042 StartFittingStateMachine: the fitting icon of the acoustic-option prompt
        FittingIcon = 19,

        // 015: members the PatientBase screens name
        ProFit = 20,
        Success = 21,

        OK = 23,
        // 096 Tinnitus: the notification icon of the paused-stimulus exit warning
        Notification = 22,
    }
}
