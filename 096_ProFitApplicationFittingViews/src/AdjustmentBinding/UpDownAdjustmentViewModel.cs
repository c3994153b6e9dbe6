/*
 * Presents one side's list of stepped adjustments as increment and decrement commands with
 * generated tooltips, and supplies before and after position data for session notes. Tooltips join
 * a translated verb, chosen by ToolTipTextType and the flip flag, with a base name taken from a
 * provider or a fixed string. An optional preset environment adjustment toggles the commands'
 * external disable flag. Callers bracket each change with BeginAdjustmentSequence and
 * EndAdjustmentSequence, which keep a binaural event transaction open in between, and call Dispose
 * to drop the event subscription.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// T is the position type of the wrapped adjustments, and the class serves as its own
    /// IAdjustmentSequence.
    /// </summary>
    public class UpDownAdjustmentViewModel<T> : PropertyChangedViewModel, IUpDownAdjustmentViewModel, IDisposable, IAdjustmentSequence, ISessionNotesProvider
    {
        #region Field(s)

        /// <summary>
        /// Taken from the application controller once, at construction; BeginAdjustmentSequence
        /// opens its event transactions on it.
        /// </summary>
        private readonly FittingDataManager _fittingDataManager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager;

        /// <summary>
        /// The one side this instance serves; it sets the side used in the tooltips and decides
        /// which change GetUndoText reads.
        /// </summary>
        private readonly Side _side;

        /// <summary>
        /// Preset environment adjustment whose disabled environment disables this adjustment. Can be null.
        /// </summary>
        private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;

        /// <summary>
        /// When set, its result replaces _tooltipBase every time tooltip text is built, so the base
        /// name can vary after construction.
        /// </summary>
        private Func<string> _tooltipBaseProvider;

        private string _tooltipBase;

        private bool _flipIncreaseDecreaseToolTipText;

        /// <summary>
        /// Used to determine how the verbs before the tooltip base are calculated.
        /// For instance, with FlipIncreaseDecreaseToolTipText being false:
        /// <para><see cref="ToolTipTextType.IncreaseDecrease"/> = "Increase/Decrease X"</para>
        /// <para><see cref="ToolTipTextType.Adjust"/> = one verb for both directions</para>
        /// <para><see cref="ToolTipTextType.EnableDisable"/> = "Enable/Disable X"</para>
        /// </summary>
        private ToolTipTextType _toolTipTextType;

        /// <summary>
        /// Set by BeginAdjustmentSequence and cleared by EndAdjustmentSequence, so it is null
        /// outside a sequence.
        /// </summary>
        private IEventTransactionContext _transactionContext;

        private IDisposable _transactionDisposable;

        /// <summary>
        /// These snapshots are taken in BeginAdjustmentSequence and passed as the before state when
        /// EndAdjustmentSequence records the session-notes context.
        /// </summary>
        private string _initialLocalizedPositionString;

        private string _initialNormalizedPositionString;

        private List<int> _initialPositionIndices;

        #endregion Field(s)

        #region Constructor(s)

        /// <summary>
        /// adjustmentInfos needs at least one entry, because the first supplies the session-notes
        /// details and its adjustment later stands for the whole list.
        /// </summary>
        public UpDownAdjustmentViewModel(Side side, IReadOnlyList<AdjustmentInfo<T>> adjustmentInfos, ICommand incrementCommand, ICommand decrementCommand,
            string tooltipBase, Func<string> tooltipBaseProvider, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
        {
            incrementCommand.ThrowIfNull(nameof(incrementCommand));
            decrementCommand.ThrowIfNull(nameof(decrementCommand));

            _side = side;
            // Select with ToList builds a new list here, so later changes to adjustmentInfos are
            // not seen.
            UpDownAdjs = adjustmentInfos.Select(x => x.Adjustment).ToList();

            SessionNotesDetails = adjustmentInfos[0].SessionNotesDetails;

            _tooltipBaseProvider = tooltipBaseProvider;
            _tooltipBase = tooltipBase;

            _presetEnvironmentAdjustment = presetEnvironmentAdjustment;

            IncrementCommand = new PreviewableCommand { BasicCommand = incrementCommand };
            DecrementCommand = new PreviewableCommand { BasicCommand = decrementCommand };

            // Tooltips are built now and rebuilt only by UpdateTooltips or the two verb setters,
            // so a provider whose text changes needs UpdateTooltips to be called again.
            UpdateTooltips();

            // If the target adjustment has a preset environment, bind to its position changed event.
            // If its new position has an operation setting, we can disable the target adjustment.
            // This is because presets set that operation setting.
            if (_presetEnvironmentAdjustment != null)
                _presetEnvironmentAdjustment.PositionChanged += PresetEnvironmentAdjustment_PositionChanged;
        }

        #endregion Constructor(s)

        #region ISessionNotesProvider

        public IReadOnlyList<IAdjustment<T>> UpDownAdjs
        {
            get;
            private set;
        }

        public SessionNotesAdjustmentDetails SessionNotesDetails { get; private set; }

        /// <summary>
        /// Only an IMultiUpDownAdjustment in first position supplies an override; any other first
        /// adjustment yields null.
        /// </summary>
        public string LocalizedAdjustmentNameOverride 
        {
            get => (UpDownAdjs[0] as IMultiUpDownAdjustment)?.LocalizedAdjustmentNameOverride;
        }

        public string NormalizedAdjustmentNameOverride
        {
            get => (UpDownAdjs[0] as IMultiUpDownAdjustment)?.NormalizedAdjustmentNameOverride;
        }

        /// <summary>
        /// Returns before and after position, as strings. If the adjustment has no PositionMap or the current position is not an enabled position,
        /// returns an empty pair.
        /// </summary>
        public (string, string) GetPositionChange(bool increment, bool normalized)
        {
            IAdjustment<T> adj = UpDownAdjs[0]; // [0] is taken as representative of the adjustment as a whole.
            if (adj.PositionMap != null)
            {
                var currentPosition = adj.Position;
                var enabledPositions = adj.GetEnabledPositions().ToList();
                // IndexOf gives -1 when the current position is not among the enabled positions,
                // which leads to the empty pair below.
                var currentPositionIndex = enabledPositions.IndexOf(currentPosition);

                if (currentPositionIndex >= 0)
                {
                    // Steps one enabled position and stops at the ends. With enabled positions [A,
                    // B, C], increment from B gives C, increment from C stays C, and decrement
                    // from A stays A.
                    var newPosition = increment ? currentPositionIndex + 1 == enabledPositions.Count ? currentPosition : enabledPositions[currentPositionIndex + 1] : currentPositionIndex == 0 ? currentPosition : enabledPositions[currentPositionIndex - 1];

                    // normalized selects the normalized category label instead of the display
                    // label, for both strings alike.
                    var oldPositionString = normalized ? adj.GetNormalizedCatLabelForPosition(currentPosition) : adj.GetCatLabelForPosition(currentPosition);
                    var newPositionString = normalized ? adj.GetNormalizedCatLabelForPosition(newPosition) : adj.GetCatLabelForPosition(newPosition);

                    return (oldPositionString, newPositionString);
                }
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Uses the same lookup as GetPositionChange without the step, and returns an empty string
        /// when there is no PositionMap or the position is not enabled.
        /// </summary>
        public string GetCurrentPositionString(bool normalized)
        {
            IAdjustment<T> adj = UpDownAdjs[0]; // [0] is taken as representative of the adjustment as a whole.
            if (adj.PositionMap != null)
            {
                var currentPosition = adj.Position;
                var enabledPositions = adj.GetEnabledPositions().ToList();
                var currentPositionIndex = enabledPositions.IndexOf(currentPosition);

                if (currentPositionIndex >= 0)
                {
                    return normalized ? adj.GetNormalizedCatLabelForPosition(currentPosition) : adj.GetCatLabelForPosition(currentPosition);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds one entry per adjustment that has a PositionMap, holding the index of its position
        /// among its enabled positions, or -1 if it is disabled. A multi adjustment without a map
        /// adds its children's indices, and any other adjustment adds none, so the count can differ
        /// from UpDownAdjs.
        /// </summary>
        public List<int> GetCurrentPositionIndices()
        {
            List<int> indices = new List<int>();
            foreach (IAdjustment<T> adj in UpDownAdjs)
            {
                if (adj.PositionMap != null)
                {
                    var currentPosition = adj.Position;
                    var enabledPositions = adj.GetEnabledPositions().ToList();
                    indices.Add(enabledPositions.IndexOf(currentPosition));
                }
                else if (adj is IMultiUpDownAdjustment multiUpDownAdjustment)
                {
                    indices.AddRange(multiUpDownAdjustment.GetChildAdjustmentPositionIndices());
                }
            }

            return indices;
        }

        /// <summary>
        /// An IMultiUpDownAdjustment contributes its children's hash codes whether or not it has a
        /// PositionMap, and every other adjustment contributes its own.
        /// </summary>
        public List<int> GetAdjustmentHashCodes()
        {
            List<int> hashCodes = new List<int>();
            foreach (IAdjustment<T> adj in UpDownAdjs)
            {
                if (adj is IMultiUpDownAdjustment multiUpDownAdjustment)
                {
                    hashCodes.AddRange(multiUpDownAdjustment.GetChildAdjustmentHashCodes());
                }
                else
                {
                    hashCodes.Add(adj.GetHashCode());
                }
            }
            return hashCodes;
        }


        #endregion ISessionNotesProvider

        /// <summary>
        /// Sets both command tooltips for this instance's own side; it runs from the constructor
        /// and whenever a verb setting changes.
        /// </summary>
        public void UpdateTooltips()
        {
            IncrementCommand.ToolTip = AdjustmentBindingUtilities.GetToolTipText(IncrementToolTipWithoutSide, _side.ToFittingSide());
            DecrementCommand.ToolTip = AdjustmentBindingUtilities.GetToolTipText(DecrementToolTipWithoutSide, _side.ToFittingSide());
        }

        /// <summary>
        /// Detaches the handler so the preset adjustment's event no longer references this
        /// instance, then passes both wrapped commands to AttemptDispose.
        /// </summary>
        public void Dispose()
        {
            if (_presetEnvironmentAdjustment != null)
                _presetEnvironmentAdjustment.PositionChanged -= PresetEnvironmentAdjustment_PositionChanged;

            AdjustmentBindingUtilities.AttemptDispose(IncrementCommand.BasicCommand);
            AdjustmentBindingUtilities.AttemptDispose(DecrementCommand.BasicCommand);
        }

        #region Event Handlers

        /// <summary>
        /// When the preset environment changes, this method determines whether this adjustment needs to be disabled. It is disabled when the preset has a disabled environment. That
        /// indicates that preset must be operating on this adjustment.
        /// </summary>
        private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // If the new or old environment is disabled, we must update our child adjustment's enabled status.
            if (e.NewPosition == EnvironmentName.Disabled ||
                e.OldPosition == EnvironmentName.Disabled)
            {
                // Only moves into or out of Disabled reach here. Moving to Disabled sets the
                // external disable, and leaving it clears the flag. Changes between two other
                // environments, and the preset's position at construction, leave the commands as
                // they are.
                DisableIfPresetIsDisabled(e.NewPosition);
            }
        }

        /// <summary>
        /// Determines whether this adjustment should be able to change positions (usually visualized by enabled / disabled buttons). It does this by checking the
        /// <paramref name="newEnvironment"/>. If that environment is disabled, we will be unable to change position as disabled indicates a preset is operating.
        /// </summary>
        private void DisableIfPresetIsDisabled(EnvironmentName newEnvironment)
        {
            // Both basic commands must implement IDisabledExternallyCommand, since each as cast
            // result is used without a null check.
            bool itemIsDisabled = newEnvironment == EnvironmentName.Disabled; // The adjustment should be disabled fully if the preset has disabled
            (IncrementCommand.BasicCommand as IDisabledExternallyCommand).DisabledExternally = itemIsDisabled;
            (DecrementCommand.BasicCommand as IDisabledExternallyCommand).DisabledExternally = itemIsDisabled;
        }

        #endregion Event Handlers

        #region IUpDownAdjustmentViewModel

        /// <inheritdoc />
        public PreviewableCommand IncrementCommand { get; private set; }

        /// <inheritdoc />
        public PreviewableCommand DecrementCommand { get; private set; }

        /// <inheritdoc />
        public IAdjustmentSequence AdjustmentSequence => this;

        #region Text

        /// <inheritdoc/>
        public string IncrementToolTipWithoutSide
        {
            get
            {
                // When a provider is present it wins over the fixed base; the verb goes through
                // the translator while the base is inserted as given.
                string adjustmentNameBase = _tooltipBaseProvider != null ? _tooltipBaseProvider() : _tooltipBase;

                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "{0} {1}",
                    UITranslator.GetString(GetIncrementVerbForTooltip()),
                    adjustmentNameBase);
            }
        }

        /// <inheritdoc/>
        public string DecrementToolTipWithoutSide
        {
            get
            {
                string adjustmentNameBase = _tooltipBaseProvider != null ? _tooltipBaseProvider() : _tooltipBase;

                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "{0} {1}",
                    UITranslator.GetString(GetDecrementVerbForTooltip()),
                    adjustmentNameBase);
            }
        }

        /// <inheritdoc/>
        public bool FlipIncreaseDecreaseToolTipText
        {
            get => _flipIncreaseDecreaseToolTipText;
            set
            {
                // Tooltips are rebuilt only when the value actually changes.
                if (_flipIncreaseDecreaseToolTipText != value)
                {
                    _flipIncreaseDecreaseToolTipText = value;
                    UpdateTooltips();
                }
            }
        }

        /// <inheritdoc/>
        public string GetIncrementTooltip(FittingSide side)
        {
            // An empty base from the provider suppresses the tooltip; an empty fixed _tooltipBase
            // does not, and the provider is called again while the text is built.
            if (_tooltipBaseProvider != null && _tooltipBaseProvider() == string.Empty)
            {
                return string.Empty;
            }

            return AdjustmentBindingUtilities.GetToolTipText(IncrementToolTipWithoutSide, side);
        }

        /// <inheritdoc/>
        public string GetDecrementTooltip(FittingSide side)
        {
            if (_tooltipBaseProvider != null && _tooltipBaseProvider() == string.Empty)
            {
                return string.Empty;
            }

            return AdjustmentBindingUtilities.GetToolTipText(DecrementToolTipWithoutSide, side);
        }

        /// <inheritdoc/>
        public ToolTipTextType ToolTipTextType
        {
            get => _toolTipTextType;
            set
            {
                // Unlike the flip flag, every assignment rebuilds the tooltips, even when the
                // value is unchanged.
                _toolTipTextType = value;
                UpdateTooltips();
            }
        }

        /// <summary>
        /// Gets the string to use for the decrement grammar.
        /// </summary>
        private ProFitStringKeys GetDecrementVerbForTooltip()
        {
            // The flip swaps the two directions' verbs, so the decrement command reads Increase
            // instead of Decrease; Adjust and any unlisted type give both commands the same verb.
            switch (ToolTipTextType)
            {
                case ToolTipTextType.IncreaseDecrease:
                    return FlipIncreaseDecreaseToolTipText ? ProFitStringKeys.Increase : ProFitStringKeys.Decrease;
                case ToolTipTextType.EnableDisable:
                    return FlipIncreaseDecreaseToolTipText ? ProFitStringKeys.Enable : ProFitStringKeys.Disable;
                case ToolTipTextType.Adjust:
                default:
                    return ProFitStringKeys.Adjust;
            }
        }

        /// <summary>
        /// Gets the string to use for the increment grammar.
        /// </summary>
        private ProFitStringKeys GetIncrementVerbForTooltip()
        {
            switch (ToolTipTextType)
            {
                case ToolTipTextType.IncreaseDecrease:
                    return FlipIncreaseDecreaseToolTipText ? ProFitStringKeys.Decrease : ProFitStringKeys.Increase;
                case ToolTipTextType.EnableDisable:
                    return FlipIncreaseDecreaseToolTipText ? ProFitStringKeys.Disable : ProFitStringKeys.Enable;
                case ToolTipTextType.Adjust:
                default:
                    return ProFitStringKeys.Adjust;
            }
        }

        #endregion Text

        #region IAdjustmentSequence

        /// <inheritdoc />
        public object BeginAdjustmentSequence()
        {
            // A new Fitting-type context is made for each sequence, and EndAdjustmentSequence
            // fills it in later.
            _transactionContext = new EventTransactionContext(TransactionType.Fitting);
            // The transaction stays open until EndAdjustmentSequence disposes it, so every step
            // between the two calls falls inside one binaural transaction.
            _transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);

            // The before state is captured after the transaction opens and before any step is
            // taken.
            _initialLocalizedPositionString = GetCurrentPositionString(false);
            _initialNormalizedPositionString = GetCurrentPositionString(true);
            _initialPositionIndices = GetCurrentPositionIndices();

            return new UndoTransactionMarker();
        }

        /// <inheritdoc />
        public void EndAdjustmentSequence(object transaction, AdjustmentChange rightChange, AdjustmentChange leftChange)
        {
            try
            {
                // GetUndoText throws for a change other than Increase or Decrease on this side;
                // the finally block still closes the transaction in that case.
                string undoText = GetUndoText(rightChange, leftChange);
                // Any increase on either side is recorded as an increment, otherwise as a decrement.
                SessionNotesEventTransactionContextFactory.UpdateMonauralEventTransactionContext(_transactionContext, this,
                    _initialLocalizedPositionString, _initialNormalizedPositionString, _initialPositionIndices, 
                    rightChange == AdjustmentChange.Increase || leftChange == AdjustmentChange.Increase ?
                    UpDownSessionAdjustmentType.Increment : UpDownSessionAdjustmentType.Decrement, _side, undoText);
            }
            finally
            {
                // Nulling after disposal means a repeated EndAdjustmentSequence without a new
                // Begin disposes nothing, because the null-conditional skips it.
                _transactionDisposable?.Dispose();
                _transactionDisposable = null;
                _transactionContext = null;
            }
        }

        private string GetUndoText(AdjustmentChange rightChange, AdjustmentChange leftChange)
        {
            // Right reads rightChange and every other side reads leftChange; the undo text is the
            // matching command's current tooltip, as set by UpdateTooltips.
            AdjustmentChange change = _side == Side.Right ? rightChange : leftChange;
            switch (change)
            {
                case AdjustmentChange.Increase:
                    return (string)IncrementCommand.ToolTip;
                case AdjustmentChange.Decrease:
                    return (string)DecrementCommand.ToolTip;
                default:
                    // Debug.Assert is compiled only in debug builds, so release builds skip
                    // straight to the exception.
                    System.Diagnostics.Debug.Assert(false, $"GetUndoText needs valid side. Side: {_side} - {change}");
                    throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, "GetUndoText needs valid side. Side: {0} - {1}", _side, change));
            }
        }

        #endregion IAdjustmentSequence

        #endregion IUpDownAdjustmentViewModel
    }
}
