/*
 * Tracks the active controller and view, raises ViewChanging and ViewChanged events, and navigates
 * to a view with an optional callback, returning a NavigationResult.
 */
using System;

namespace ProFit.Application.MVC
{
    public interface INavigationController
    {
        Controller ActiveController { get; }

        IView ActiveView { get; }

        event EventHandler<ViewChangedEventArgs> ViewChanged;

        event EventHandler<ViewChangedEventArgs> ViewChanging;

        NavigationResult NavigateToView(IView view, Action onViewChangingCallback = null);
    }
}
