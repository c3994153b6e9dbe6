/*
 * Navigation button command that also gives the fitting view it stands for, by id and by type.
 */
using ProFit.Application.MVC;

namespace ProFit.Application.GlobalViews.Navigation
{
    public interface IFittingViewNavigationButtonCommand : IViewNavigationButtonCommand
    {
        FittingViewId ViewId { get; }
        FittingViewType ViewType { get; }
    }
}
