/*
 * Lets a caller ask which fitting graph type is currently displayed.
 */
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public interface ICurrentGraphTypeProvider
    {
        FittingGraphType GetCurrentlyDisplayedGraphType();
    }
}
