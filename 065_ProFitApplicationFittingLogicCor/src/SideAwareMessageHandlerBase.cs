using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using Shared.Framework.MVVM;
using System.Windows;
using System.Windows.Threading;

namespace ProFit.Application.FittingLogicCore
{
  /// <summary>
  /// The base class for any side-aware message handlers
  /// </summary>
  public abstract class SideAwareMessageHandlerBase : ISideAwareMessageHandler
  {
    private WPFMessageBoxViewModel _viewModel;
    private bool _cancelling;
    private (FittingSide Side, DialogResult Result) _lastResult;
    private readonly SemaphoreSlim _dialogSemaphore;
    private readonly object _sideLock = new object();

    /// <summary>
    /// Gets the automation name for the result dialog.
    /// </summary>
    /// <value>The automation name already localized.</value>
    protected abstract string DialogAutomationName { get; }

    /// <summary>
    /// Gets the title of the dialog.
    /// </summary>
    /// <value>The title already localized.</value>
    protected abstract string DialogTitle { get; }

    /// <summary>
    /// Gets the dialog text already localized.
    /// </summary>
    /// <returns>Returns the dialog text</returns>
    protected abstract string GetDialogText();

    /// <summary>
    /// Gets the appropriate dialog buttons to display.
    /// </summary>
    /// <returns>Returns a list of dialog buttons.</returns>
    protected abstract List<WPFMessageBoxButton> GetDialogButtons();

    /// <summary>
    /// Gets the FittingSide for this handler
    /// </summary>
    protected FittingSide FittingSide { get; }

    /// <summary>
    /// Gets the FittingSide for which the dialog is currently being shown
    /// </summary>
    protected FittingSide ShowingForSide { get; private set; } = FittingSide.None;

    /// <summary>
    /// Initializes a new instance of the <see cref="SideAwareMessageHandlerBase"/> class.
    /// </summary>
    /// <param name="fittingSide">The fitting side for which this message handler will be used.</param>
    public SideAwareMessageHandlerBase(FittingSide fittingSide)
    {
      FittingSide = fittingSide;
      _dialogSemaphore = new SemaphoreSlim(1);
    }

    /// <summary>
    /// Shows a message for a particular FittingSide.
    /// </summary>
    /// <param name="fittingSide">The fitting side.</param>
    public void ShowMessage(FittingSide fittingSide)
    {
      // Snapshot taken before the task runs, so a call that adds no new side (the ear is already
      // shown) neither opens nor updates the dialog.
      var alreadyShowingSide = ShowingForSide;
      Task.Run(() =>
      {
        // Runs on a pool thread, so ShowingForSide is read and written under a lock; concurrent
        // calls for both ears each add their side.
        bool show;
        lock (_sideLock)
        {
          ShowingForSide = ShowingForSide.AddSide(fittingSide);
          show = ShowingForSide != FittingSide.None && ShowingForSide != alreadyShowingSide;
        }

        if (show)
        {
          ShowOrUpdateDialog();
        }
      });
    }

    /// <summary>
    /// Shows the dialog, or updates it if it is already showing.
    /// </summary>
    private void ShowOrUpdateDialog()
    {
      // Held until the view model is updated or created on the dispatcher thread; released inside
      // UpdateViewModel or ShowDialog, not on this path.
      _dialogSemaphore.Wait();

      // obtain the dialog text and buttons now to avoid race conditions
      var text = GetDialogText();
      var windowTitle = DialogTitle;
      var buttonList = GetDialogButtons();
      // The dialog must be built and changed on the UI thread, so every touch of the view model is
      // marshalled through this dispatcher.
      var dispatcher = System.Windows.Application.Current.Dispatcher;

      // if currently showing, simply update the text
      if (_viewModel is not null)
      {
        if (dispatcher.CheckAccess())
        {
          UpdateViewModel();
        }
        else
        {
          dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateViewModel);
        }
        // Semaphore stays held here; UpdateViewModel releases it once the dispatcher runs it.
        return;
      }

      void UpdateViewModel()
      {
        _viewModel.MessageText = text;
        _viewModel.ButtonList = buttonList;
        _viewModel.RefreshBindings();
        // Released only after the new text and buttons are bound, so a second show or cancel waits
        // for this update.
        _dialogSemaphore.Release();
      }

      // show a new dialog
      void ShowDialog()
      {
        _viewModel = new WPFMessageBoxViewModel
        {
          MessageText = text,
          Result = MessageBoxResult.None,
          ButtonList = buttonList,
          WPFMessageBoxIcon = MessageBoxImage.Warning
        };
        _viewModel.CloseCommandExecuted += ViewModel_CloseCommandExecuted;
        // Released before Show, which may block until the dialog closes; holding it would stall
        // any update or cancel waiting on it.
        _dialogSemaphore.Release();

        WPFMessageBoxView.Show(windowTitle, _viewModel, DialogAutomationName);
      }

      if (dispatcher.CheckAccess())
      {
        ShowDialog();
      }
      else
      {
        dispatcher.BeginInvoke(DispatcherPriority.Normal, ShowDialog);
      }
    }

    /// <summary>
    /// Handles the dialog CloseCommandExecute event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void ViewModel_CloseCommandExecuted(object sender, EventArgs e)
    {
      // Records every side still showing when the user closes the dialog, not just the side that
      // opened it.
      _lastResult = (ShowingForSide, (DialogResult)_viewModel.Result);
      ShowingForSide = FittingSide.None;
      _viewModel.CloseCommandExecuted -= ViewModel_CloseCommandExecuted;
      // Cleared so the next ShowMessage builds a new dialog instead of updating a closed one.
      _viewModel = null;

      // don't propogate events if we were cancelled
      if (!_cancelling)
      {
        Closed?.Invoke(this, _lastResult);
      }
    }

    /// <summary>
    /// Cancels the message for the specified FittingSide.
    /// </summary>
    /// <param name="fittingSide">The fitting side.</param>
    public void CancelMessageForSide(FittingSide fittingSide)
    {
      // Nothing to do when that side is not showing, so no Closed event is raised for it.
      if (!ShowingForSide.IsSideIncluded(fittingSide))
      {
        return;
      }
      Task.Run(() =>
      {
        ShowingForSide = ShowingForSide.RemoveSide(fittingSide);

        if (ShowingForSide == FittingSide.None)
        {
          if (_viewModel is not null)
          {
            // Set around PerformClose so the close handler skips its own Closed event; it depends
            // on PerformClose invoking the handler synchronously.
            _cancelling = true;
            _viewModel.PerformClose();
            _cancelling = false;
          }
        }
        else
        {
          // Another side is still showing, so the dialog stays open with text refreshed for the
          // remaining side.
          ShowOrUpdateDialog();
        }

        // Closed fires once per cancelled side, after the dialog is closed or updated.
        _lastResult = (fittingSide, DialogResult.Cancel);
        Closed?.Invoke(this, _lastResult);
      });
    }

    /// <summary>
    /// Occurs when the message handler closes
    /// </summary>
    public event EventHandler<(FittingSide fittingSide, DialogResult result)> Closed;

    /// <summary>
    /// Gets the most recent Side/Result which triggered a Closed event
    /// </summary>
    public (FittingSide Side, DialogResult Result) LastResult => _lastResult;
  }
}
