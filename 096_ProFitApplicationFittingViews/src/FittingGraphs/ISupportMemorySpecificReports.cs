using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interface marks classes that are used on report that supports memory specific data
    /// </summary>
    public interface ISupportMemorySpecificReports
    {
        /// <summary>
        /// Memory index provider used when a report shows data for one memory.
        /// </summary>
        ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; }
        IFittingInstrument FittingInstrument { get; }
    }
}
