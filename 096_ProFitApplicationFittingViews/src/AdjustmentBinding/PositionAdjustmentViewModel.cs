/*
 * Binds one adjustment to an up/down control, exposing its position as an index with bounds,
 * labels and tooltips. Events from the adjustment, its position map and an optional
 * preset-environment adjustment are passed on as property-change notifications so bindings
 * refresh. When an undo-text function is supplied, setting Value wraps the change in an event
 * transaction. BeginAdjustmentSequence opens it and captures the starting labels and indices, and
 * EndAdjustmentSequence records a session-notes entry with an up/down direction and then closes
 * it. Dispose removes the handlers the constructor attached.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class PositionAdjustmentViewModel<T> : PropertyChangedViewModel, IPositionAdjustmentViewModel, IDisposable, IAdjustmentSequence, ISessionNotesProvider
    {
        #region Private Members

        protected IAdjustment<T> Adjustment { get; private set; }
        protected IVirtualHearingAid VirtualHearingAid { get; private set; }
        private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;
        /// <summary>
        /// Index read in the Value setter just before TrySetPosition. It is used both for the
        /// change direction and as the earlier value passed to GetUndoText.
        /// </summary>
        private int _adjustmentValueBeforeTransaction;
        /// <summary>
        /// True only when getUndoText was supplied, and it selects the transaction path in the
        /// Value setter.
        /// </summary>
        private readonly bool _useUndoTransactions;
        /// <summary>
        /// Set by BeginAdjustmentSequence and reset to null in EndAdjustmentSequence, so it is
        /// non-null only while a sequence is open.
        /// </summary>
        private IEventTransactionContext _transactionContext;
        private IDisposable _transactionDisposable;

        /// <summary>
        /// Called with the new index first and the index from before the change second.
        /// </summary>
        public Func<int, int, string> GetUndoText { get; private set; }

        public FittingSide Side { get; private set; }

        /// <summary>
        /// Read from the application singleton when the object is built, so the session and fitting
        /// controllers must already exist when this view model is created.
        /// </summary>
        private readonly FittingDataManager _fittingDataManager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager;

        // Store initial positions for determining the correct adjustment change direction since by the time the undo
        // entry is created the Adjustment change event and Session log entry already updated.
        private string _initialLocalizedPositionString;
        private string _initialNormalizedPositionString;
        private List<int> _initialPositionIndices;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// adjustmentInfo is dereferenced at once, so it must not be null. The handlers attached
        /// here stay until Dispose is called.
        /// </summary>
        public PositionAdjustmentViewModel(IVirtualHearingAid vha, FittingSide side, AdjustmentInfo<T> adjustmentInfo, string toolTipTextBase, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null, Func<int, int, string> getUndoText = null)
        {
            this.VirtualHearingAid = vha;
            this.Adjustment = adjustmentInfo.Adjustment;
            this.SessionNotesDetails = adjustmentInfo.SessionNotesDetails;
            this.ToolTipTextBase = toolTipTextBase;
            // Joins the localized increase/decrease prefix with the side-specific text built from
            // toolTipTextBase.
            ToolTipText = $"{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LabelIncreaseDecreaseTooltipText)} {AdjustmentBindingUtilities.GetToolTipText(toolTipTextBase, side)}";
            this.GetUndoText = getUndoText;

            if (this.GetUndoText != null)
            {
                _useUndoTransactions = true;
            }

            this.Side = side;

            _presetEnvironmentAdjustment = presetEnvironmentAdjustment;

            this.Adjustment.PositionChanged += OnPositionChanged;
            this.Adjustment.EnabledChanged += OnEnabledChanged;
            this.Adjustment.PositionMap.AnyPositionItemChanged += OnAnyPositionMapItemChanged;

            if (_presetEnvironmentAdjustment != null)
            {
                _presetEnvironmentAdjustment.PositionChanged += OnPositionChanged_Environment;
            }
        }

        /// <summary>
        /// A preset-environment change matters here only because a Disabled preset turns the
        /// control off.
        /// </summary>
        private void OnPositionChanged_Environment(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            OnPropertyChanged(nameof(IsEnabled));
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Mirrors the constructor's subscriptions. Without this, the adjustment's events keep a
        /// reference to this view model.
        /// </summary>
        public void Dispose()
        {
            this.Adjustment.PositionChanged -= OnPositionChanged;
            this.Adjustment.EnabledChanged -= OnEnabledChanged;
            this.Adjustment.PositionMap.AnyPositionItemChanged -= OnAnyPositionMapItemChanged;

            if (_presetEnvironmentAdjustment != null)
            {
                _presetEnvironmentAdjustment.PositionChanged -= OnPositionChanged_Environment;
            }
        }

        #endregion

        #region Public Properties

        public virtual string ToolTipText { get; private set; }
        public string ToolTipTextBase { get; private set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Generic handler for position-changed events. In most cases, this handler no longer is used,
        /// as each adjustment subclass handles decisions regarding UI updates, knowing when/how to
        /// raise property change events, and maintaining undo transactions
        /// </summary>
        public virtual void OnPositionChanged(object sender, PositionChangedEventArgs<T> e)
        {
            OnPropertyChanged(nameof(this.Value));
            OnPropertyChanged(nameof(this.CurrentSelectionText));
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.IsEnabled));
        }

        /// <summary>
        /// A change to a map item can move the current index and change its label, so both bindings
        /// are refreshed.
        /// </summary>
        private void OnAnyPositionMapItemChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.Value));
            OnPropertyChanged(nameof(this.CurrentSelectionText));
        }

        #endregion

        #region Binded Public Properties

        /// <summary>
        /// IsEnabled must check state of preset environment, if applicable.
        /// </summary>
        private bool IsPresetDisabled()
        {
            // With no preset adjustment the null-conditional yields null, which is not equal to
            // Disabled, so the result is false.
            return _presetEnvironmentAdjustment?.Position == EnvironmentName.Disabled;
        }

        public bool IsEnabled
        {
            get { return Adjustment.Enabled && !IsPresetDisabled(); }
        }

        /// <summary>
        /// This property gets and sets the current selected up down adjustment position
        /// </summary>
        public int Value
        {
            get
            {
                return this.Adjustment.IndexOfPosition(this.Adjustment.Position);
            }
            set
            {
                // The requested index is turned into its position before any transaction is
                // opened.
                T currentPositionBeforeUpDown = this.Adjustment.GetPositionAtIndex(value);

                if (_useUndoTransactions)
                {
                    object beginToken = BeginAdjustmentSequence();
                    // The index is read after the transaction opens but before the position
                    // changes.
                    _adjustmentValueBeforeTransaction = Value;

                    bool changed = this.Adjustment.TrySetPosition(currentPositionBeforeUpDown);
                    // When the set is rejected, Value is raised anyway so a bound control reads
                    // back the actual index instead of keeping the one it asked for.
                    if (!changed)
                    {
                        OnPropertyChanged(nameof(this.Value));
                    }
                    // For example, index 3 before and 5 after gives Increase, and equal indices
                    // give NoChange. The same value is passed for right and left because this view
                    // model serves one side.
                    AdjustmentChange adjustmentChange = DetermineAdjustmentChange(_adjustmentValueBeforeTransaction, this.Value);
                    EndAdjustmentSequence(beginToken, adjustmentChange, adjustmentChange);
                }
                else
                {
                    if (!this.Adjustment.TrySetPosition(currentPositionBeforeUpDown))
                    {
                        OnPropertyChanged(nameof(this.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Clamps before assigning. With Minimum 0 and Maximum 7, 9 becomes 7 and -2 becomes 0. The
        /// assignment then goes through the Value setter, including its undo path.
        /// </summary>
        public void SetValueInRange(int newValue)
        {
            if (newValue > Maximum)
            {
                newValue = Maximum;
            }
            else if (newValue < Minimum)
            {
                newValue = Minimum;
            }

            Value = newValue;
        }

        /// <summary>
        /// This property gets the maximum value of the up down adjustment
        /// This is positions index based
        /// </summary>
        public int Maximum
        {
            get
            {
                try
                {
                    // The index of the last key in the map's ordering. Any exception, such as
                    // Last() on an empty map, makes the result 0.
                    T lastPosition = this.Adjustment.PositionMap.ToOrderedEnumerable().Last().Key;
                    return this.Adjustment.IndexOfPosition(lastPosition);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// This property gets the minimum value of the up down adjustment
        /// This is positions index based
        /// </summary>
        public int Minimum
        {
            get
            {
                try
                {
                    // The index of the first key in the map's ordering, with 0 returned when the
                    // lookup throws.
                    T firstPosition = this.Adjustment.PositionMap.ToOrderedEnumerable().First().Key;
                    return this.Adjustment.IndexOfPosition(firstPosition);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// This property gets the display text for the current selected position
        /// </summary>
        public virtual string CurrentSelectionText
        {
            get
            {
                return NGTranslationUtils.GetLocalizedPositionLabelString<T>(this.Adjustment, this.Adjustment.Position);
            }
        }

        /// <summary>
        /// This method gets the display text for a position at a given position index (assuming that the method is called for an up down adjustment)
        /// </summary>
        /// <param name="positionIndex">position index</param>
        public virtual string GetPerformanceStringForPosition(int positionIndex)
        {
            // Converts the index to a position and returns that position's localized label.
            return NGTranslationUtils.GetLocalizedPositionLabelString<T>(this.Adjustment, this.Adjustment.GetPositionAtIndex(positionIndex));
        }

        public virtual string GetToolTipForPosition(int positionIndex)
        {
            return NGTranslationUtils.GetPositionTooltipString<T>(this.Adjustment, this.Adjustment.GetPositionAtIndex(positionIndex));
        }

        #endregion

        #region Implementation of IAdjustmentViewModel

        /// <summary>
        /// This method is called to indicate the start of an adjustment sequence
        /// </summary>
        public object BeginAdjustmentSequence()
        {
            // Events in this transaction will be consolidated into a single undo history entry. Disposing
            // this object ends the transaction.
            _transactionContext = new EventTransactionContext(TransactionType.Program);
            // Starting labels and indices are taken before any change so the session note can show
            // the values from before and after.
            _transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);

            _initialLocalizedPositionString = GetCurrentPositionString(normalized: false);
            _initialNormalizedPositionString = GetCurrentPositionString(normalized: true);
            _initialPositionIndices = GetCurrentPositionIndices();

            // EndAdjustmentSequence does not read this token. The state lives in fields, so a
            // second Begin on the same instance before End overwrites the first sequence's
            // context.
            return new UndoTransactionMarker();
        }

        /// <summary>
        /// This method is called when an adjustment sequence is completed
        /// </summary>
        /// <param name="transaction">this token will be passed in adjustment BeginAdjustment call</param>
        /// <param name="rightChange">right value change</param>
        /// <param name="leftChange">left value change</param>
        public void EndAdjustmentSequence(object transaction, AdjustmentChange rightChange, AdjustmentChange leftChange)
        {
            try
            {
                // Builds the undo text from the current index and the index captured in the Value
                // setter.
                string undo = this.GetUndoText(this.Value, _adjustmentValueBeforeTransaction);

                // The direction is Up when either side increased and Down otherwise, so NoChange
                // is also recorded as Down.
                SessionNotesEventTransactionContextFactory.UpdateMonauralEventTransactionContext(
                    _transactionContext,
                    this,
                    _initialLocalizedPositionString,
                    _initialNormalizedPositionString,
                    _initialPositionIndices,
                    (rightChange == AdjustmentChange.Increase || leftChange == AdjustmentChange.Increase ?
                        UpDownSessionAdjustmentType.Up :
                        UpDownSessionAdjustmentType.Down),
                    Side.ToPrinozo(),
                    undo
                );
            }
            finally
            {
                // Runs even when building the note throws, so the transaction is always closed and
                // the next Begin starts with cleared fields.
                _transactionDisposable?.Dispose();
                _transactionDisposable = null;
                _transactionContext = null;
            }
        }

        #endregion

        #region ISessionNotesProvider

        public SessionNotesAdjustmentDetails SessionNotesDetails { get; private set; }

        public string LocalizedAdjustmentNameOverride => null;

        public string NormalizedAdjustmentNameOverride => null;

        /// <summary>
        /// Returns the current label and the label one enabled position up or down, normalized or
        /// localized as requested.
        /// </summary>
        public (string localNameAdjustment, string adjustment) GetPositionChange(bool increment, bool normalized)
        {
            if (this.Adjustment.PositionMap != null)
            {
                T currentPosition = this.Adjustment.Position;
                List<T> enabledPositions = this.Adjustment.GetEnabledPositions().ToList();
                // The index counts only enabled positions, so it can differ from Value, which
                // indexes through IndexOfPosition.
                int index = enabledPositions.IndexOf(currentPosition);

                if (index >= 0)
                {
                    // The result stays at the ends. With enabled positions [A, B, C], incrementing
                    // from C stays at C, and decrementing from B gives A.
                    T newPosition = increment ? index + 1 == enabledPositions.Count ? currentPosition : enabledPositions[index + 1]
                                              : index == 0 ? currentPosition : enabledPositions[index - 1];

                    string initialString = normalized ? this.Adjustment.GetNormalizedCatLabelForPosition(currentPosition) : this.Adjustment.GetCatLabelForPosition(currentPosition);
                    string finalString = normalized ? this.Adjustment.GetNormalizedCatLabelForPosition(newPosition) : this.Adjustment.GetCatLabelForPosition(newPosition);

                    return (initialString, finalString);
                }
            }

            // Returned when there is no position map or the current position is not among the
            // enabled ones.
            return (string.Empty, string.Empty);
        }

        public string GetCurrentPositionString(bool normalized)
        {
            // With a map present, the single index is -1 when the current position is not enabled,
            // and an empty string is returned.
            if (this.Adjustment.PositionMap != null && GetCurrentPositionIndices().FirstOrDefault() >= 0)
            {
                if (normalized)
                {
                    return this.Adjustment.GetNormalizedCatLabelForPosition(this.Adjustment.Position);
                }
                else
                {
                    return this.Adjustment.GetCatLabelForPosition(this.Adjustment.Position);
                }
            }

            return string.Empty;
        }

        public List<int> GetCurrentPositionIndices()
        {
            List<int> indices = new();

            if (this.Adjustment.PositionMap != null)
            {
                List<T> enabledPositions = this.Adjustment.GetEnabledPositions().ToList();

                // Adds one entry, which is -1 if the current position is not in the enabled list.
                indices.Add(enabledPositions.IndexOf(this.Adjustment.Position));
            }
            else if (this.Adjustment is IMultiUpDownAdjustment multiAdjustment)
            {
                // A multi up/down adjustment without a map reports one index per child adjustment.
                indices.AddRange(multiAdjustment.GetChildAdjustmentPositionIndices());
            }

            return indices;
        }

        public List<int> GetAdjustmentHashCodes()
        {
            // Identifies the adjustment by its hash code, given as a one-element list.
            return new() { this.Adjustment.GetHashCode() };
        }

        private AdjustmentChange DetermineAdjustmentChange(int valueBeforeChange, int valueAfterChange)
        {
            if (valueAfterChange > valueBeforeChange)
            {
                return AdjustmentChange.Increase;
            }
            else if (valueAfterChange < valueBeforeChange)
            {
                return AdjustmentChange.Decrease;
            }
            return AdjustmentChange.NoChange;
        }

        #endregion ISessionNotesProvider
    }
}
