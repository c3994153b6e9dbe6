namespace ProFit.Framework.Communications
{
    /// <summary>
    /// The outcome of a cancel attempt. Pending is 0, so it is also the value of an unset field.
    /// </summary>
    public enum CancelResult
    {
        Pending,
        Canceling,
        Canceled,
        Unavailable,

        // members the application main part (042) uses
        Failed = 4,
        // 042 StartFittingStateMachine: the cancel answers of the state machine joined to the declared ones
        CancelPending = Pending,
        CancelInProgress = Canceling,
        AlreadyCanceled = Canceled,
        AlreadyCompleted = Unavailable,
        // 042 Cloud/Program.cs: the cancel answers of another version joined to the declared ones
        CancelSuccessful = Pending,
        CancelNotNecessary = Canceled,
        CantCancel = Unavailable,
    }
}
