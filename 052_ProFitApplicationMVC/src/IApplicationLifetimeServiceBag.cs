using ProFit.Framework.Components;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Services that live as long as the application and are shared across its views.
    /// </summary>
    public interface IApplicationLifetimeServiceBag
    {
        /// <summary>
        /// Gets the IBeginInvoke on the UI thread - this one is followed by QueueFittingApp responses on the fittingApp level
        /// </summary>
        IBeginInvoke BeginInvoke { get; }

        /// <see cref="ProFit.Application.MVC.IGeneralDialogService"/>
        IGeneralDialogService GeneralDialogService { get; }
    }

}
