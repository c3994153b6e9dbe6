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

        // 042 StartFittingStateMachine: the wait dialogs of the start-fitting states (next numbers)
        ProgrammingDevice = 4,
        ReadingAid = 5,
    }
}
