namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// How far the fitting of a hearing aid has come, as its fitting configuration stores it; the fitting steps are
    /// in their order, so that the lesser of two is the earlier.
    /// </summary>
    public enum FittingProgress
    {
        NotStarted,
        PreTest,
        Started,
        InProgress,
        FirstFit,
        Fit,
        FollowUp,
        Complete,
        None,
        Virgin,
        ReadError,
        Profile,
        Connected,
        Disconnected,
    }
}
