using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Application.Main.Directors;
using ProFit.Application.MVC;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Dialogs.UiBlocking;

/// <summary>
/// Director that owns a WPFFittingDialog built from the given controller. The static helper below
/// works on any WPFDialog.
/// </summary>
public class UiBlockingDialogDirector : FittingDirector
{
    private readonly WPFFittingDialog wpfFittingDialog;

    public UiBlockingDialogDirector(ProFitFittingController controller)
        : base(new WPFFittingDialog(controller))
    {
        // Dialog is the base class's dialog. It is pointed back at this director.
        wpfFittingDialog = Dialog;
        wpfFittingDialog.Director = this;
    }


    /// <summary>
    /// Blocks the UI and Executes an action
    /// </summary>
    public static void BlockUiAndExecuteAction(WPFDialog dialog, Action actionToAwait, string text = null)
    {
        // set the view model on the UI Blocking View
        UiBlockingDialogViewModel vm = new() { TextToDisplay = text };
        UiBlockingDialogView view = new() { DataContext = vm };

        dialog.Content = view;

        // don't show the system menu
        // user can't x out the dialog
        dialog.ShowSystemMenu = false;

        // close the dialog if the Action completes before the dialog is shown
        bool isCloseRequested = false;
        // Taken both around setting the flag with ForceClose and around the check before
        // ShowDialog, so the two never interleave.
        object isCloseRequestedLock = new(); // gate isCloseRequested


        // invoke action on background thread
        Task.Factory.StartNew(() =>
        {
            Action action = () =>
            {
                try
                {
                    // The finally block closes the dialog whether or not the action throws.
                    actionToAwait();
                }
                finally
                {
                    lock (isCloseRequestedLock)
                    {
                        isCloseRequested = true;
                        dialog.ForceClose();
                    }
                }
            };

            // if not on the UI Thread
            // delay until the dialog is showing, then invoke on the UI Thread
            // otherwise invoke immediately
            if (!view.Dispatcher.CheckAccess())
            {
                // Gives ShowDialog time to open before the close is queued to the UI thread.
                Thread.Sleep(TimeSpan.FromSeconds(1));
                _ = view.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        });


        // if the action already completed don't show dialog
        lock (isCloseRequestedLock)
        {
            // ForceClose has already run, so showing now would leave nothing to close the dialog.
            if (isCloseRequested) return;
        }


        try
        {
            ApplicationCursorManager.SetCursor(CursorType.Wait);
            _ = dialog.ShowDialog();
        }
        catch (InvalidOperationException)
        {
            // catch exception in case app is shutting down
            dialog.ForceClose();
        }
        finally
        {
            // Restores the cursor even when ShowDialog throws.
            ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
        }
    }
}
