using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Used as a default placeholder when a <see cref="FittingDialogView"/> does not have a <see cref="FittingGraph"/>.
    /// </summary>
    internal class DummyCurrentGraphTypeProvider : ICurrentGraphTypeProvider
    {
        private readonly FittingGraphType _fittingGraphType;

        /// <summary>
        /// Initializes a dummy <see cref="ICurrentGraphTypeProvider"/> using the passed graph type.  When the graph type is not
        /// specified, <see cref="FittingGraphType.Unspecified"/> is used.
        /// </summary>
        public DummyCurrentGraphTypeProvider(FittingGraphType fittingGraphType = FittingGraphType.Unspecified)
        {
            // Always reports the same type, since it has no graph to query.
            _fittingGraphType = fittingGraphType;
        }

        public FittingGraphType GetCurrentlyDisplayedGraphType()
        {
            return _fittingGraphType;
        }
    }
}
