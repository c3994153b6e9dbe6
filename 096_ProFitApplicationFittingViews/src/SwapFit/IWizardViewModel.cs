/*
 * Wizard page contract with change notification. It reports whether cancel, forward and back are
 * allowed, along with the forward button text and the page title, and it can go forward.
 */
using System.ComponentModel;

namespace ProFit.Application.FittingViews.SwapFit
{
    public interface IWizardViewModel: INotifyPropertyChanged
    {
        bool CanBeCanceled { get; }
        bool CanGoForward { get; }
        bool CanGoBack { get; }
        string ForwardText { get; }
        string Title { get; }
        bool IsWaitingForGoForwardNotification { get; }
        void GoForward();
    }
}
