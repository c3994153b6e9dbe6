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

        // 042 (the dialog service, commands and start-fitting states): another version's names of the three waits, the
        //  dialog service's in declared order (discovery, download, none); reading the aid is the fitting's wait, programming,
        //  recovering the aid and the programmer test the busy communication's
        ProgrammerTest = CommBusyWaitDialog,
        AidRecovery = CommBusyWaitDialog,
        Discovery = FittingWaitDialog,
        Download = CommBusyWaitDialog,
        None = NoMessageWaitDialog,
        ProgrammingDevice = CommBusyWaitDialog,
        ReadingAid = FittingWaitDialog,
    }
}
