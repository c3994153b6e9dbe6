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
    }
}
