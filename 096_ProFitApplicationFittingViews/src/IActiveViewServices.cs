using ProFit.Application.MVC;
using System;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Provides clients with a means to query the active view.
    /// </summary>
    public interface IActiveViewServices
    {
        /// <summary>
        /// Sent when the active view has changed (e.g. the user has selected a different view).
        /// </summary>
        event EventHandler<ViewChangedEventArgs> ViewChanged;

        /// <summary>
        /// Returns true if the provided feature is supported by the active view.
        /// </summary>
        bool IsSupportedByActiveView(FittingFeatures feature);
    }
}
