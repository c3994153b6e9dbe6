/*
 * Toggles a boolean fitting adjustment after asking each instrument side to clear its BLE bonds
 * and accessory associations. SetIsSelected groups the work into one binaural event transaction or
 * one monaural transaction per supported side, and each group runs TrySetPositionAsync. That
 * method starts one clear task per side in parallel and records the sides that succeed in
 * _bleBondsCleared. It applies the new position only after those tasks finish, or directly when no
 * instrument is live. A successful change empties the global undo and redo stacks.
 */
using Zenrovio.Shared.Controls.WPF;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ProFit.Application.FittingLogicCore.EventTransactions;

namespace ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentMediators
{
    /// <summary>
    /// Boolean adjustment mediator which also sends a command to the instrument to clear BLE bonds on certain state changes.
    /// </summary>
    public class ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentMediator : BooleanAdjustmentMediator
    {
        #region Constructor(s)

        /// <summary>
        /// Hands the binaural callback, adjustment pair, transaction manager and optional cancel
        /// callback to the base mediator, and keeps the fitting data manager for the live check and
        /// for the instrument task runner.
        /// </summary>
        public ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentMediator(
            FittingDataManager fittingDataManager,
            Func<bool> applyChangesBinaurally,
            Pair<AdjustmentInfo<bool>> booleanAdjustments,
            IEventTransactionManager eventTransactionManager,
            CancelPositionChangeFunc<bool> cancelPositionChangeFunc = null) :
            base(applyChangesBinaurally, booleanAdjustments, eventTransactionManager, cancelPositionChangeFunc)
        {
            _fittingDataManager = fittingDataManager.ThrowIfNull(nameof(fittingDataManager));
        }

        #endregion Constructor(s)

        #region Field(s)

        private readonly FittingDataManager _fittingDataManager;

        /// <summary>
        /// Records which sides reported a successful clear during the current TrySetPositionAsync
        /// call; it is replaced at the start of each call and written by the parallel clear tasks.
        /// </summary>
        private Pair<bool> _bleBondsCleared;

        #endregion Field(s)


        #region BooleanAdjustmentMediator

        /// <summary>
        /// The whole change runs under a wait cursor, and it returns early when the selection check
        /// cancels it.
        /// </summary>
        public override void SetIsSelected(FittingSide side, bool isSelected)
        {
            using (Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                if (SelectionCancellationCheck(side, isSelected))
                {
                    return;
                }

                var eventTransactionContext = CreateEventTransactionContext(side, isSelected);


                bool adjustmentSuccessful = false;

                // A binaural request, or a mediator set to apply binaurally, handles both sides of
                // the pair in one binaural transaction with a single attempt.
                if (ApplyChangesBinaurally() || side == FittingSide.Binaural)
                {
                    using (_eventTransactionManager.CreateBinauralEventTransaction(eventTransactionContext))
                    {
                        // adjustmentSuccessful is read after this call, so the code relies on the
                        // async lambda having finished when the call returns.
                        AsyncHelper.RunSyncWithoutBlockingDispatcher(async () =>
                        {
                            adjustmentSuccessful = await TrySetPositionAsync(BooleanAdjustments, isSelected);
                        });
                    }
                }
                else
                {
                    // Each single side gets its own monaural transaction, and adjustmentSuccessful
                    // is assigned per side, so after the loop it holds the result of the last side
                    // attempted.
                    foreach (Side singleSide in side.GetSingleDormerex2SideIterator())
                    {
                        var adjustments = BooleanAdjustments.ViewFrom(singleSide);
                        // Sides whose view reports no supported side are skipped, with no
                        // transaction and no attempt.
                        if (adjustments.SupportedSide != FittingSide.None)
                        {
                            using (_eventTransactionManager.CreateMonauralEventTransaction(eventTransactionContext, singleSide))
                            {
                                AsyncHelper.RunSyncWithoutBlockingDispatcher(async () =>
                                {
                                    adjustmentSuccessful = await TrySetPositionAsync(adjustments, isSelected);
                                });
                            }
                        }
                    }
                }

                if (adjustmentSuccessful)
                {
                    // The stacks are cleared on the UI dispatcher, so no undo or redo entry made
                    // before a successful change remains available.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        GlobalFittingData.Instance.UndoMgr.ClearStacks();
                    });
                }
            }
        }

        /// <summary>
        /// Attempts to change the adjustments to match the results of isSelected.
        /// Returns whether or not the state of the adjustments was changed.
        /// </summary>
        private async Task<bool> TrySetPositionAsync(IReadOnlyPair<IAdjustment<bool>> adjustments, bool isSelected)
        {
            var stateChanged = false;

            List<Task> tasks = new List<Task>();
            // The pair is reset before any task starts, so sides cleared in an earlier call do not
            // count toward this one.
            _bleBondsCleared = new Pair<bool>();
            // The fitting counts as live when any instrument has a live source; otherwise no
            // command is sent and the position is applied directly below.
            bool isLiveFitting = _fittingDataManager.Instruments.Any(x => x.Source == FittingInstrumentSource.Live);
            try
            {
                if (isLiveFitting)
                {
                    // One clear task is started for each side the iterator yields from the
                    // supported side, and all of them are awaited together.
                    foreach (Side fittingSide in adjustments.SupportedSide.GetSingleDormerex2SideIterator())
                    {
                        tasks.Add(ClearBleBondsAndAccessoryAssociationsSingleSideAsync(fittingSide));
                    }
                    // If a task throws, the finally block below still runs before the exception
                    // leaves the method, and the return is then skipped.
                    await Task.WhenAll(tasks);
                }
            }
            finally
            {
                // Update association if we are fitting and the single side we are handling has a bond state OR we are simulating. 
                if (_bleBondsCleared.SupportedSide == adjustments.SupportedSide || !isLiveFitting)
                {
                    foreach (var adjustment in adjustments)
                    {
                        // could have already been in the state we want (there is no guarantee that
                        // equal bool adjustments are in the same state)
                        // Also check if the position is enabled.
                        if (adjustment.Enabled && adjustment.PositionMap[isSelected].Enabled)
                        {
                            adjustment.TrySetPosition(isSelected);
                        }
                    }

                    // stateChanged becomes true whenever this branch runs, even when every
                    // TrySetPosition was skipped or the adjustments were already in the target
                    // state; otherwise the method returns false and nothing is changed.
                    stateChanged = true;
                }
            }

            return stateChanged;
        }

        /// <summary>
        /// Sends the clear command for one side through the instrument task runner and marks that
        /// side in _bleBondsCleared only when the runner reports success.
        /// </summary>
        private async Task ClearBleBondsAndAccessoryAssociationsSingleSideAsync(Side side)
        {
            var clearBleBondsTask = new TaskClearBleBondsAndAccessoryAssociations(side);
            // Because of ConfigureAwait(false) the write to _bleBondsCleared may run off the
            // calling context, and a false result leaves the side unmarked.
            if (await _fittingDataManager.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(clearBleBondsTask).ConfigureAwait(false))
            {
                _bleBondsCleared[side] = true;
            }
        }

        #endregion BooleanAdjustmentMediator
    }
}
