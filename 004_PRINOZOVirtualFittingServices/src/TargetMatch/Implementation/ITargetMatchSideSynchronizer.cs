namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Hands the target-match synchronization data of one side to the other side of a binaural fitting.
    /// </summary>
    public interface ITargetMatchSideSynchronizer
    {
        TargetMatchSynchronizationData SynchronizationData { get; }
    }
}
