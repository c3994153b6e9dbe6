namespace PRINOZO.Fitting.Services.Framework
{
    using System.Threading.Tasks;
    using Common.ComponentFramework.Data;
    using Common.ComponentFramework.Utils;

    /// <summary>
    /// A fitting service that the hearing-aid controller notifies of the values it is about to commit to the aid,
    /// in the order their <see cref="ISortableByType.NeedsToRunAfter"/> gives.
    /// </summary>
    public interface ICommitFeatureChangesListener : ISortableByType
    {
        Task OnCommitingFeatureChangesAsync(ReadOnlyModeledInstrumentValues pendingParameterValues);
    }
}
