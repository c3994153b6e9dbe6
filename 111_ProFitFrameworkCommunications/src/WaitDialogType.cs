namespace ProFit.Framework.Communications
{
    /// <summary>
    /// FittingWaitDialog is 0 and is the default; NoMessageWaitDialog shows no text.
    /// </summary>
    public enum WaitDialogType
    {
        FittingWaitDialog,
        CommBusyWaitDialog,
        NoMessageWaitDialog
    }
}
