/*
 * Binds a sound-class slider to a left and right position adjustment and records each drag as one
 * undoable binaural event. The value-changed commands write the slider value to one side and
 * mirror it to the other side when the current side includes it. AdjustmentSequenceBegins opens an
 * event transaction and snapshots each side's position strings and indices. AdjustmentSequenceEnds
 * compares those snapshots with the current indices and rolls back when nothing moved; otherwise
 * it builds an event description and updates session notes. It then always disposes the
 * transaction, so the begin command must run before the end command.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ColEx = System.Collections.Generic.CollectionExtensions;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class SoundClassAdjustmentViewModel : BinauralPositionMemoryAdjustmentViewModel
    {
        //initialize the fitting data manager to the one from the current fitting context
        //so that it can be used to create an event transaction context... this is just to get
        //around a MEF problem I couldn't get figured out any other way
        readonly FittingDataManager _fittingDataManager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager;

        /// <summary>
        /// The open transaction's context and handle live between the begin and end commands and
        /// are cleared in the end command's finally block.
        /// </summary>
        IEventTransactionContext _transactionContext;
        IDisposable _transactionDisposable;
        /// <summary>
        /// Per-side snapshots taken when a sequence begins; the end command compares against them
        /// and passes them to session notes.
        /// </summary>
        Pair<string> _initialLocalizedPositionStrings;
        Pair<string> _initialNormalizedPositionStrings;
        Pair<List<int>> _initialPositionIndices;

        /// <summary>
        /// Constructor for Active Sound Class Adjustment
        /// </summary>
        /// <param name="leftVM"></param>
        /// <param name="rightVM"></param>
        /// <param name="curSide"></param>
        /// <param name="parentSoundClassViewModel"></param>
        public SoundClassAdjustmentViewModel(IPositionAdjustmentViewModel leftVM, IPositionAdjustmentViewModel rightVM
            , FittingSide curSide, SoundClassViewModel parentSoundClassViewModel)
            : base(leftVM, rightVM)
        {
            // The parent supplies the IsRefreshing guard used by the value commands and the
            // SoundClassText used in the event description.
            ParentSoundClassViewModel = parentSoundClassViewModel;
            CurrentSide = curSide;
        }

        public SoundClassViewModel ParentSoundClassViewModel { get; private set; }

        public ICommand LeftValueChanged
        {
            get
            {
                // Each read of this property builds a new command instance; nothing is cached.
                return new DelegateCommand((obj) =>
                {
                    // Non-double parameters are ignored, and so are values arriving while the
                    // parent is refreshing, so a programmatic refresh does not write back into the
                    // adjustments.
                    if (obj is double && ParentSoundClassViewModel != null && !ParentSoundClassViewModel.IsRefreshing)
                    {
                        // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                        int val = Convert.ToInt32((double)obj, CultureInfo.InvariantCulture);
                        if (LeftAdjustment != null) LeftAdjustment.Value = val;
                        // When the current side also includes the right ear, the right adjustment
                        // follows the left value through SetValueInRange instead of a direct Value
                        // assignment.
                        if (CurrentSide.IsSideIncluded(FittingSide.Right))
                        {
                            RightAdjustment.SetValueInRange(val);
                        }
                    }
                });
            }
        }
        public ICommand RightValueChanged
        {
            get
            {
                // This mirrors LeftValueChanged with the roles of the two sides swapped.
                return new DelegateCommand((obj) =>
                {
                    if (obj is double && ParentSoundClassViewModel != null && !ParentSoundClassViewModel.IsRefreshing)
                    {
                        int val = Convert.ToInt32((double)obj, CultureInfo.InvariantCulture);
                        if (RightAdjustment != null) RightAdjustment.Value = val;
                        if (CurrentSide.IsSideIncluded(FittingSide.Left))
                        {
                            LeftAdjustment.SetValueInRange(val);
                        }
                    }
                });
            }
        }

        public ICommand AdjustmentSequenceBegins
        {
            get
            {
                return new DelegateCommand((obj) =>
                {
                    //create an event transaction
                    _transactionContext = new EventTransactionContext(TransactionType.EnvironmentAdjustment);
                    // The transaction stays open for the whole drag and is disposed only by
                    // AdjustmentSequenceEnds.
                    _transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);

                    _initialLocalizedPositionStrings = new Pair<string>();
                    _initialNormalizedPositionStrings = new Pair<string>();
                    // Fresh pairs are created on each begin, so values from an earlier sequence
                    // never leak into this one.
                    _initialPositionIndices = new Pair<List<int>>();
                    //record initial position strings and indexes for each side
                    _positionAdjustmentViewModels.ViewFrom(CurrentSide)
                        .ForEachSide((positionAdjustmentViewModel, side) =>
                        {
                            // Only adjustments that implement ISessionNotesProvider are
                            // snapshotted; other sides leave their entries unset.
                            if (positionAdjustmentViewModel is ISessionNotesProvider positionAdjustmentViewModelWithSessionNotes)
                            {
                                _initialLocalizedPositionStrings[side] = positionAdjustmentViewModelWithSessionNotes.GetCurrentPositionString(false);
                                _initialNormalizedPositionStrings[side] = positionAdjustmentViewModelWithSessionNotes.GetCurrentPositionString(true);

                                _initialPositionIndices[side] = positionAdjustmentViewModelWithSessionNotes.GetCurrentPositionIndices();
                            }
                        });
                });
            }
        }

        /// <summary>
        /// This will TRY to execute after adjustment seqeuence ends,
        /// unless changes to the transaction are committed prior
        /// </summary>
        public ICommand AdjustmentSequenceEnds
        {
            get
            {
                return new DelegateCommand((obj) =>
                {
                    try
                    {
                        //if there have been no changes, then indicate undo to prevent
                        //committing this transaction
                        Pair<int?> deltas = new Pair<int?>();
                        // Despite its name, undoSide collects the sides whose position actually
                        // changed, and it later tells session notes which sides to record.
                        var undoSide = new SideHelper(FittingSide.None);
                        _positionAdjustmentViewModels.ViewFrom(CurrentSide)
                            .ForEachSide((positionAdjustmentViewModel, side) =>
                                {
                                    if (positionAdjustmentViewModel is ISessionNotesProvider positionAdjustmentViewModelWithSessionNotes)
                                    {
                                        // Only the first position index is compared, and an empty
                                        // list reads as 0. For example, a start of [3] and a
                                        // current value of [5] give a delta of +2 and add the
                                        // side.
                                        int first = _initialPositionIndices[side].FirstOrDefault();
                                        int second = positionAdjustmentViewModelWithSessionNotes.GetCurrentPositionIndices().FirstOrDefault();
                                        if (first != second)
                                        {
                                            undoSide.Add(side);
                                            deltas[side] = (second - first);
                                        }
                                    }
                                });

                        // When no side changed, the transaction is marked for rollback. The return
                        // still runs the finally block, which disposes it.
                        if (undoSide.Side == FittingSide.None)
                        {
                            _transactionContext.UndoOperation = UndoOperation.Rollback;
                            return;
                        }

                        string adjustmentDetails = "";

                        /** Only left side adjustment
                         * There are four situations:
                         * Adjust up & Adjust down are enabled: Increasing, Decreasing & Reverting
                         * Adjust Up enabled: Increasing
                         * Adjust Down enabled: Decreasing
                         * Adjust Up & Adjust Down are disabled: Unselectable Sound Class likely the "General" sound class
                         */
                        bool increasePerformed = false;
                        bool decreasePerformed = false;
                        
                        IPositionAdjustmentViewModel leftOrRightVm = LeftAdjustment;

                        // for auto sound classes the right side is the one to worry about
                        if (CurrentSide.IsSideIncluded(FittingSide.Right))
                            leftOrRightVm = RightAdjustment;

                        // Two-position adjustments (Maximum of 1) are described by the performance
                        // string of the new position rather than by a direction.
                        if ((leftOrRightVm != null) && (leftOrRightVm.Maximum == 1))
                            adjustmentDetails = leftOrRightVm.GetPerformanceStringForPosition(leftOrRightVm.Value);
                        else
                        {
                            // If the deltas point in opposite directions, for example left +1 and
                            // right -1, both flags become true. The details then stay empty, which
                            // is the reverting case.
                            if (deltas.Any(x => x != null && x > 0)) increasePerformed = true;
                            if (deltas.Any(x => x != null && x < 0)) decreasePerformed = true;

                            //possible outcome of an Adjust: 
                            //Increasing
                            if (increasePerformed && !decreasePerformed)
                                adjustmentDetails = UITranslator.GetString(ProFitStringKeys.EventHistory_Increasing);
                            //Decreasing
                            else if (!increasePerformed && decreasePerformed)
                                adjustmentDetails = UITranslator.GetString(ProFitStringKeys.EventHistory_Decreasing);
                        }
                        //else Reverting do nothing!

                        string eventDescription = string.Format(CultureInfo.InvariantCulture, "{0} {1}", ParentSoundClassViewModel.SoundClassText, adjustmentDetails);

                        // Adjust the event transaction context for session notes creation
                        var adjustmentViewModelsWithSessionNotes = new Pair<ISessionNotesProvider>(_positionAdjustmentViewModels[Side.Left] as ISessionNotesProvider,
                            _positionAdjustmentViewModels[Side.Right] as ISessionNotesProvider);
                        // The type is Up only when an increase occurred, so a decrease-only change
                        // and a mixed change are both reported as Down.
                        SessionNotesEventTransactionContextFactory.UpdateBinauralEventTransactionContext(_transactionContext, adjustmentViewModelsWithSessionNotes,
                            _initialLocalizedPositionStrings, _initialNormalizedPositionStrings, _initialPositionIndices,
                            increasePerformed == true ? UpDownSessionAdjustmentType.Up : UpDownSessionAdjustmentType.Down, undoSide, eventDescription);
                    }
                    finally
                    {
                        // Nulling the handle and context after disposal means a second end call
                        // without a new begin finds no transaction to reuse.
                        _transactionDisposable?.Dispose();
                        _transactionDisposable = null;
                        _transactionContext = null;
                    }
                });
            }
        }
    }

}
