/*
 * Shows the retrieved sessions panel and turns the user's commands on a chosen session into
 * navigation or into applying settings. The panel and view model are built on the first Show and
 * reused afterwards. Each Show refreshes the list and subscribes to the view model's commands and
 * to patient changes; each Hide removes the panel and undoes those subscriptions. Show and Hide
 * must therefore alternate, or handlers get attached more than once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ProFit.Application.MVC;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;

namespace ProFit.Application.Main.Directors.Wpf;

public class RetrieveSessionView
    : AbstractView<SessionModel, RetrieveSessionController, RetrieveSessionViewType>, IRetrieveSessionView, IDirector
{
    public RetrieveSessionView(RetrieveSessionController controller) : base(controller, RetrieveSessionViewType.Default)
    {
    }

    /// <summary>
    /// Answers true for its own Default type and also for the RetrieveSession fitting view type, so
    /// either key selects this view.
    /// </summary>
    public override bool IsViewType(object type)
    {
        if (type is RetrieveSessionViewType sessionViewType && sessionViewType == RetrieveSessionViewType.Default)
            return true;
        if (type is FittingViewType fittingViewType && fittingViewType == FittingViewType.RetrieveSession)
            return true;
        return false;
    }

    private RetrievedSessionsPanel _view;
    private SessionConnectViewModel _viewModel;

    public void Show(IView oldView)
    {
        if (_view == null)
        {
            _view = new RetrievedSessionsPanel();
            _viewModel = new SessionConnectViewModel();
            _view.DataContext = _viewModel;
            _view.Padding = new Thickness(100, 0, 0, 0);
            _view.ShowSideButtons = true;
            // The key handler is attached once with the panel, unlike the command handlers below,
            // which are attached on every Show.
            _view.KeyDown += Keyshortcuts;
        }

        _viewModel.UpdateSessions();
        _viewModel.OkCommandExecuted += OkCommandExecuted;
        _viewModel.ViewSessionExecuted += ViewSessionExecuted;
        _viewModel.ConnectAndApplyExecuted += ConnectAndApplyExecuted;
        // Refreshes the session list when the office system's patient changes while the view is
        // shown.
        OfficeSystemRoot.Instance.PatientChanged += Instance_PatientChanged;
        InspireView.AddContent(_view);
    }

    private void Keyshortcuts(object sender, KeyEventArgs e)
    {
        var datacontext = _view.DataContext as SessionConnectViewModel;
        datacontext.ProcessKeystroke(e);
    }

    private void OkCommandExecuted(object sender, EventArgs e)
    {
        if (_viewModel.SelectedSession != null)
        {
            // OK and View both navigate to the selected session's default screen and differ only
            // in the flag passed: true here, false for View.
            ProFitController.Instance.NavigateToDefaultScreenForItem(_viewModel.SelectedSession.Session, true);
        }
    }

    private void ConnectAndApplyExecuted(object sender, EventArgs args)
    {
        // Without a selection nothing happens; the view hides only when the apply settings dialog
        // returns true.
        if (_viewModel.SelectedSession != null &&
            AppController.Instance.GeneralDialogService.ShowApplySettingsDialog(_viewModel.SelectedSession.Session))
        {
            Hide(null);
        }
    }

    private void ViewSessionExecuted(object sender, EventArgs e)
    {
        if (_viewModel.SelectedSession != null)
        {
            ProFitController.Instance.NavigateToDefaultScreenForItem(_viewModel.SelectedSession.Session, false);
        }
    }

    public void Hide(IView newView)
    {
        // Hide needs a prior Show, since it uses the panel and view model created there.
        InspireView.RemoveContent(_view);
        _viewModel.Uninitialize();
        _viewModel.OkCommandExecuted -= OkCommandExecuted;
        _viewModel.ViewSessionExecuted -= ViewSessionExecuted;
        _viewModel.ConnectAndApplyExecuted -= ConnectAndApplyExecuted;
        OfficeSystemRoot.Instance.PatientChanged -= Instance_PatientChanged;
    }

    private void Instance_PatientChanged(object sender, EventArgs e)
    {
        _viewModel.UpdateSessions();
    }
}
