namespace ProFit.Framework.Communications
{
    /// <summary>
    /// FittingWaitDialog is 0 and is the default; NoMessageWaitDialog shows no text.
    /// </summary>
    public enum WaitDialogType
    {
        FittingWaitDialog,
        CommBusyWaitDialog,
        NoMessageWaitDialog,

        // 042 Commands/Directors: names the commands and directors use
        ProgrammerTest = 3,

        // members the application main part (042) uses
        AidRecovery = 4,
        Discovery = 5,
        Download = 6,
        None = 7,
        // 042 StartFittingStateMachine: the wait dialogs of the start-fitting states (next numbers)
        ProgrammingDevice = 8,
        ReadingAid = 9,
    }
}
