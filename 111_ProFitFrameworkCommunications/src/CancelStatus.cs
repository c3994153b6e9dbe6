namespace ProFit.Framework.Communications
{
    /// <summary>
    /// The progress of a cancel request. NotRequested is 0, so it is the default for a new field.
    /// </summary>
    public enum CancelStatus
    {
        NotRequested,
        Requested,
        Canceling,
        Canceled,

        // 042 StartFittingStateMachine: the state machine's cancel states joined to the declared ones
        CancelRequested = Requested,
        UserCanceled = Canceled,
        CanceledByUser = Canceled,
    }
}
