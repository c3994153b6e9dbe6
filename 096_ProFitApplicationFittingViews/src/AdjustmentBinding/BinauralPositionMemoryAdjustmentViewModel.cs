/*
 * Wraps a left and a right IPositionAdjustmentViewModel as one binaural adjustment and records
 * each change as a binaural event transaction for session notes. BeginAdjustmentSequence opens the
 * transaction and snapshots each side's position strings and indices. EndAdjustmentSequence builds
 * a description and an increment or decrement type from the per-side changes, passes these with
 * the snapshots into the transaction context, and then closes the transaction. The two calls share
 * state through private fields, so Begin must run before each End.
 */
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class BinauralPositionMemoryAdjustmentViewModel : BaseNotifyPropertyChanged, IAdjustmentSequence, IDisposable
    {
        public BinauralPositionMemoryAdjustmentViewModel(IPositionAdjustmentViewModel leftVM, IPositionAdjustmentViewModel rightVM)
        {
            // The Pair is built left first, right second, the same order EndAdjustmentSequence
            // uses for its session-notes providers.
            _positionAdjustmentViewModels = new Pair<IPositionAdjustmentViewModel>(leftVM, rightVM);
            FlipIncreaseDecreaseUndoText = false;
        }

        public virtual void Dispose()
        {
            // Both side view models are handed to AttemptDispose, right first.
            AdjustmentBindingUtilities.AttemptDispose(RightAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(LeftAdjustment);
        }

        #region Helper Properties

        /// <summary>
        /// When true, increases are reported with the decrease text and as a decrement, and
        /// decreases the other way round.
        /// </summary>
        public bool FlipIncreaseDecreaseUndoText { get; set; }

        #endregion

        #region Aggregated ViewModel public properties

        public IPositionAdjustmentViewModel LeftAdjustment
        {
            get { return _positionAdjustmentViewModels[Side.Left]; }
        }
        
        public IPositionAdjustmentViewModel RightAdjustment
        {
            get { return _positionAdjustmentViewModels[Side.Right]; }
        }

        /// <summary>
        /// Only Right and Left map to an adjustment. Binaural or any other side returns null.
        /// </summary>
        public IPositionAdjustmentViewModel AdjustmentForSide(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return RightAdjustment;
                case FittingSide.Left:
                    return LeftAdjustment;
                default:
                    return null;
            }
        }

        public FittingSide AdjustmentAvailableSide
        {
            // Computed by Pair from the two adjustment references, left then right.
            get { return new Pair<object>(LeftAdjustment, RightAdjustment).NonDefaultSide; }
        }

        public FittingSide CurrentSide
        {
            get { return _currentSide; }
            set { SetProperty(ref _currentSide, value, "CurrentSide"); }
        }

        #endregion

        #region IAdjustmentSequence Implementation

        public IAdjustmentSequence AdjustmentSequence
        {
            get { return this; }
        }

        /// <summary>
        /// Opens a binaural transaction through the FittingDataManager and snapshots each side's
        /// localized and normalized position strings and position indices. Sides that do not
        /// implement ISessionNotesProvider leave their snapshot entries unset. The returned marker
        /// is only a token; EndAdjustmentSequence does not read it.
        /// </summary>
        public object BeginAdjustmentSequence()
        {

            _transactionContext = new EventTransactionContext(TransactionType.BinauralChanging);
            _transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);
            _initialLocalizedPositionStrings = new Pair<string>();
            _initialNormalizedPositionStrings = new Pair<string>();
            _initialPositionIndices = new Pair<List<int>>();
            _positionAdjustmentViewModels.ForEachSide((positionAdjustmentViewModel, side) =>
            {
                var sessionNotesProvider = positionAdjustmentViewModel as ISessionNotesProvider;
                if (sessionNotesProvider != null)
                {
                    _initialLocalizedPositionStrings[side] = sessionNotesProvider.GetCurrentPositionString(false);
                    _initialNormalizedPositionStrings[side] = sessionNotesProvider.GetCurrentPositionString(true);
                    _initialPositionIndices[side] = sessionNotesProvider.GetCurrentPositionIndices();
                }
            });
            return new UndoTransactionMarker();
        }
        
        /// <summary>
        /// If both sides changed, the left description overwrites the right one, so only one side's
        /// text is kept. The adjustment type is Increment when either side increased and Decrement
        /// otherwise, including when neither side changed; FlipIncreaseDecreaseUndoText swaps both
        /// outcomes. For example, with the flip on and a right-side Increase, the description uses
        /// the decrease text and the type is Decrement.
        /// </summary>
        public void EndAdjustmentSequence(object transaction, AdjustmentChange rightChange, AdjustmentChange leftChange)
        {
            try
            {
            var sideHelper = new SideHelper();
            string desc = string.Empty;
            string positiveChangeStr = FlipIncreaseDecreaseUndoText
                            ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HAManufPositionADJDecrease)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HAManufPositionADJIncrease);
            string negativeChangeStr = FlipIncreaseDecreaseUndoText
                            ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HAManufPositionADJIncrease)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HAManufPositionADJDecrease);
                  
            if (rightChange != AdjustmentChange.NoChange)
            {
                sideHelper.Add(FittingSide.Right);
                desc = string.Format(CultureInfo.CurrentCulture, "{0} {1}", rightChange == AdjustmentChange.Increase ? positiveChangeStr : negativeChangeStr, RightAdjustment.ToolTipTextBase);
            }
            if (leftChange != AdjustmentChange.NoChange)
            {
                sideHelper.Add(FittingSide.Left);
                desc = string.Format(CultureInfo.CurrentCulture, "{0} {1}", leftChange == AdjustmentChange.Increase ? positiveChangeStr : negativeChangeStr, LeftAdjustment.ToolTipTextBase);
            }

                // Uses the same left-then-right order as the snapshot pairs, so current and
                // initial values line up per side.
                var currentViewModel = new Pair<ISessionNotesProvider>(_positionAdjustmentViewModels[Side.Left] as ISessionNotesProvider,
                                                                _positionAdjustmentViewModels[Side.Right] as ISessionNotesProvider);
                UpDownSessionAdjustmentType adjustmentType;
                if (FlipIncreaseDecreaseUndoText)
                {
                    adjustmentType = (rightChange == AdjustmentChange.Increase || leftChange == AdjustmentChange.Increase) ? UpDownSessionAdjustmentType.Decrement : UpDownSessionAdjustmentType.Increment;
                }
                else
                {
                    adjustmentType = (rightChange == AdjustmentChange.Increase || leftChange == AdjustmentChange.Increase) ? UpDownSessionAdjustmentType.Increment : UpDownSessionAdjustmentType.Decrement;
                }

                SessionNotesEventTransactionContextFactory.UpdateBinauralEventTransactionContext(
                    _transactionContext,
                    currentViewModel,
                    _initialLocalizedPositionStrings,
                    _initialNormalizedPositionStrings,
                    _initialPositionIndices,
                    adjustmentType,
                    sideHelper,
                    desc);
            }
            finally
            {
                // The finally block closes the transaction even if building the description or
                // updating the context throws. Clearing the fields means a new
                // BeginAdjustmentSequence is needed before the next End.
                _transactionDisposable?.Dispose();
                _transactionDisposable = null;
                _transactionContext = null;
            }
        }

        #endregion

        #region Fields

        private FittingSide _currentSide;

        private IEventTransactionContext _transactionContext;
        private IDisposable _transactionDisposable;
        private Pair<string> _initialLocalizedPositionStrings;
        private Pair<string> _initialNormalizedPositionStrings;
        private Pair<List<int>> _initialPositionIndices;


        protected readonly Pair<IPositionAdjustmentViewModel> _positionAdjustmentViewModels;
        /// <summary>
        /// Resolved once at construction through the AppController singleton chain, so that chain
        /// must already be set up when this view model is created.
        /// </summary>
        readonly FittingDataManager _fittingDataManager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager;

        #endregion
    }
    /// <summary>
    /// Empty type used only as the object returned by BeginAdjustmentSequence.
    /// </summary>
    public  class UndoTransactionMarker { } 
}
