using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.Main;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.DataTracking;
using ProFit.Framework.Undo;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.RemoteProgramming;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.HearingAid;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
/// <summary>
/// Undoes or redoes the changes on both aids inside one combined transaction, and turns a missing
/// stored undo file into a warning.
/// </summary>
public class UndoRedoManager
{
    private enum UndoRedoEnum { Undo, Redo } ;

    private static bool _IsUndoInProcess = false;
    private static bool _IsRedoInProcess = false;

    #region Undo
    /// <summary>
    /// Gets whether undo items exist.
    /// </summary>
    public static bool UndoItemsExist { get { return GlobalFittingData.Instance.UndoMgr.UndoStack.Count() > 0; } }

    /// <summary>
    /// Gets whether there is currently an undo operation in progress.
    /// </summary>
    public static bool IsUndoInProcess { get { return _IsUndoInProcess; } }
    
    /// <summary>
    /// Undoes to a prior recorded state.
    /// </summary>
    /// <param name="IndexOfItemToUndo">The index of the item on the list that the user
    /// clicked.  All the items from the top of the stack to the indexed item will be undone.
    /// If the item of interest is at the top of the stack, the value associated with this
    /// parameter should be 0.</param>
    public static void Undo(int IndexOfItemToUndo)
    {
        // An empty stack does nothing: no cursor change and no tracking.
        if (UndoItemsExist)
        {
            ProFitController.Instance.View.SetCursor(CursorType.Busy);

            // Set before the work and cleared in finally, so IsUndoInProcess is true for the whole
            // operation, even when it throws.
            _IsUndoInProcess = true;
            try
            {
                using (CreateUndoRedoTransaction())
                {
                    IList<string> UndoRedoTextItems = new List<string>();
                    // Texts are captured and tracked before UndoMgr.Undo changes the stack, so
                    // tracking sees the list the user chose from.
                    foreach (UndoRedoStackItem undoRedoItem in UndoStack)
                    {
                        UndoRedoTextItems.Add(undoRedoItem.UndoRedoText);
                    }
                    TrackData.UndoFittingAdjustment(IndexOfItemToUndo, UndoRedoTextItems);
                    GlobalFittingData.Instance.UndoMgr.Undo(IndexOfItemToUndo);
                }
            }
            catch (UndoFileMissingException undoFileMissingException)
            {
                // Only a missing undo file becomes a warning. Other exceptions propagate after the
                // finally block runs.
                DisplayUndoFileMissingMessage(UndoRedoEnum.Undo);
            }
            finally
            {
                _IsUndoInProcess = false;

                // Restore the initial cursor,
                ProFitController.Instance.View.RestoreCursor(CursorType.Busy);
            }
        }
    }

    /// <summary>
    /// Gets the undo stack.
    /// </summary>
    public static UndoRedoStack UndoStack { get { return GlobalFittingData.Instance.UndoMgr.UndoStack; } }
    #endregion

    #region Redo
    /// <summary>
    /// Gets whether redo items exist.
    /// </summary>
    public static bool RedoItemsExist { get { return GlobalFittingData.Instance.UndoMgr.RedoStack.Count() > 0; } }

    /// <summary>
    /// Gets whether there is currently a redo operation in progress.
    /// </summary>
    public static bool IsRedoInProcess { get { return _IsRedoInProcess; } }

    /// <summary>
    /// Redoes to a undone state.
    /// </summary>
    /// <param name="IndexOfItemToRedo">The index of the item on the list that the user
    /// clicked.  All the items from the top of the stack to the indexed item will be redone.
    /// If the item of interest is at the top of the stack, the value associated with this
    /// parameter should be 0.</param>
    public static void Redo(int IndexOfItemToRedo)
    {
        if (RedoItemsExist)
        {
            ProFitController.Instance.View.SetCursor(CursorType.Busy);

            _IsRedoInProcess = true;
            try
            {
                using (CreateUndoRedoTransaction())
                {
                    // Captured before Redo changes the stack, the same as for undo.
                    IList<string> RedoRedoTextItems = new List<string>();
                    foreach (UndoRedoStackItem redoRedoItem in RedoStack)
                    {
                        RedoRedoTextItems.Add(redoRedoItem.UndoRedoText);
                    }
                    TrackData.RedoFittingAdjustment(IndexOfItemToRedo, RedoRedoTextItems);
                    GlobalFittingData.Instance.UndoMgr.Redo(IndexOfItemToRedo);
                }
            }
            catch (UndoFileMissingException undoFileMissingException)
            {
                DisplayUndoFileMissingMessage(UndoRedoEnum.Redo);
            }
            finally
            {
                _IsRedoInProcess = false;

                // Restore the initial cursor,
                ProFitController.Instance.View.RestoreCursor(CursorType.Busy);
            }
        }
    }

    /// <summary>
    /// Gets the redo stack.
    /// </summary>
    public static UndoRedoStack RedoStack { get { return GlobalFittingData.Instance.UndoMgr.RedoStack;} }
    #endregion

    private static void DisplayUndoFileMissingMessage(UndoRedoEnum undoOrRedo)
    {
        // The message is a format string whose placeholder takes the translated Undo or Redo word.
        string undoOrRedoStr = undoOrRedo == UndoRedoEnum.Undo ? UITranslator.GetString(ProFitStringKeys.UndoCapital) : UITranslator.GetString(ProFitStringKeys.RedoCapital);
        string message = UITranslator.GetString(ProFitStringKeys.UndoFileNotFoundMessage);
        string title = UITranslator.GetString(ProFitStringKeys.WarningCapitalCase);

        SimpleCustomWpfMessageBox.Show(
            string.Format(System.Globalization.CultureInfo.CurrentCulture, message, undoOrRedoStr), 
            title, 
            Shared.Framework.MVVM.MessageBoxButtons.Ok, 
            CustomMessageBoxIcon.Warning,
            string.Empty,
            null);
    }

    /// <summary>
    /// Combines a binaural event transaction, mirror-change suppression for each aid and skipped
    /// binaural sync into one disposable. Disposing it releases these in reverse order.
    /// </summary>
    private static IDisposable CreateUndoRedoTransaction()
    {
        Stack<IDisposable> innerTransactions = new Stack<IDisposable>();
        
        FittingDataManager fittingDataManager = CurrentViewManager.Instance.BoundFittingState.FittingDataManager;
        IVirtualHearingAid leftHearingAid = fittingDataManager.Instruments.Left?.VirtualHearingAid;
        IVirtualHearingAid rightHearingAid = fittingDataManager.Instruments.Right?.VirtualHearingAid;

        // Pushed first so it is disposed last, after suppression and the sync flags have been
        // released.
        innerTransactions.Push(fittingDataManager.CreateBinauralEventTransaction());

        // Begin suppress mirror changes transaction.
        innerTransactions.Push(leftHearingAid?.GetComponent<IMirrorChangesSuppressor>()?.BeginSuppressMirrorChangesTransaction());
        // A null is pushed when an aid or its suppressor is absent. The dispose loop skips nulls.
        innerTransactions.Push(rightHearingAid?.GetComponent<IMirrorChangesSuppressor>()?.BeginSuppressMirrorChangesTransaction());

        var syncStatuses = new List<IHasEnvironmentBinauralSyncStatus>();
        // Binaural sync is skipped while the stored state is applied. Every preset changed here is
        // remembered, so only those are reset afterwards.
        if (leftHearingAid != null)
        {
            foreach (IHasEnvironmentBinauralSyncStatus changeSetting in leftHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets.OfType<IHasEnvironmentBinauralSyncStatus>())
            {
                changeSetting.ForceSkipSynchronization = true;
                syncStatuses.Add(changeSetting);
            }
        }

        if (rightHearingAid != null)
        {
            foreach (IHasEnvironmentBinauralSyncStatus changeSetting in rightHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets.OfType<IHasEnvironmentBinauralSyncStatus>())
            {
                changeSetting.ForceSkipSynchronization = true;
                syncStatuses.Add(changeSetting);
            }
        }

        // Pushed last, so the sync flags are cleared first when disposing.
        innerTransactions.Push(new DisposableTransaction(() =>
        {
            foreach (IHasEnvironmentBinauralSyncStatus changeSetting in syncStatuses)
            {
                changeSetting.ForceSkipSynchronization = false;
            }
        }));

        return new DisposableTransaction(() =>
        {
            // Dispose of inner transactions in the opposite order they were created
            while (innerTransactions.Count > 0)
            {
                // Each dispose is guarded, so one failure does not leave the remaining
                // transactions undisposed.
                try
                {
                    innerTransactions.Pop()?.Dispose();
                }
                catch (Exception)
                {
                    // Do nothing.
                    // This is mostly to prevent exceptions in this logic from getting hidden by other exceptions thrown in the undo logic.
                }
            }
        });
    }


}


}
