using System;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// Interface for a fitting director. A fitting director is an object that controls views within
    /// the various screens. For instance, the graph and fitting screen screens (each called MainControl)
    /// will use a director to hang pieces of the view on the screen.
    /// </summary>
    public interface IDirector : IDisposable
    {
        /// <summary>
        /// Receives the view being left so the director can hand over from it.
        /// </summary>
        void Show(IView oldView);
        /// <summary>
        /// Receives the view that is coming in.
        /// </summary>
        void Hide(IView newView);
    }
}
