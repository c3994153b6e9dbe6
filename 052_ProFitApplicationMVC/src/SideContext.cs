/*
 * Gives one ear's view of a fitting session. Construction takes this side's fitting condition from
 * the model, resolves the marketed hearing-aid controller and virtual aid, and binds them to the
 * FittingDataManager. It then subscribes to the environment adjustment of each fitting preset and
 * to two fitting-configuration adjustments. Preset queries go to FittingInstrument, which is
 * looked up from the model on each access. Preset changes go through FittingDataManager and raise
 * enabled and preset events on this context and on the model. Best fits run inside an event
 * transaction on the instrument, and UninitializeSideContext removes the subscriptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Shared.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Subclasses supply Side. The base constructor reads Side and calls InitializeSideContext, so
    /// by the language's rules both run before any subclass constructor body and must not depend on
    /// state set there.
    /// </summary>
    public abstract class SideContext : ISideFittingContext
    {
        protected FittingModel State { get; private set; }
        /// <summary>
        /// Null when the model has no condition for this side; the context then stays unbound.
        /// </summary>
        private ModelHelpers.FittingConditions.MonauralFittingCondition _myFittingCondition;
        public PRINOZO.App.HearingAid.IMarketedHearingAidController MarketedHearingAidController { get; private set; }
        public PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid VirtualHearingAid { get; private set; }

        protected SideContext(FittingModel state)
        {
            State = state;

            // Built inside the model's binaural event transaction: the side's fitting condition binds this side's fitting
            // instrument to its aid. A side without a condition or aid stays unbound (IsValidContext false).
            _myFittingCondition = state.FittingCondition?.FittingConditions[Side.ToFittingSide()];
            MarketedHearingAidController = _myFittingCondition?.GetMarketedHearingAidController(Side);
            VirtualHearingAid = MarketedHearingAidController?.HearingAidController?.VirtualHearingAid;
            // Without an aid, nothing is bound and nothing is subscribed, and
            // WasSideOriginallyLive keeps its default of false.
            if (VirtualHearingAid == null)
            {
                return;
            }

            WasSideOriginallyLive = _myFittingCondition.WasSideOriginallyLive(Side);
            state.FittingDataManager.BindToInstrument(Side, MarketedHearingAidController, VirtualHearingAid,
                _myFittingCondition.GetContextInitializeInstrumentSource(Side), WasSideOriginallyLive, _myFittingCondition.AudiogramComposer,
                _myFittingCondition is ModelHelpers.FittingConditions.SwapFitFittingCondition, _myFittingCondition.GetFirmwareVersion(),
                _myFittingCondition.GetRicCableSize(), _myFittingCondition.OtherSideSerialNumber, _myFittingCondition.GetAutoFitOperationSessionData());
            // Keeps MarketedHearingAidController, and through it the fitting condition, in step
            // when the instrument changes controller.
            FittingInstrument.MarketedHearingAidControllerChanged += FittingInstrument_MarketedHearingAidControllerChanged;
            InitializeSideContext();
        }

        #region ISideFittingContext Implementation

        public abstract Side Side { get; }

        public bool IsValidContext
        {
            get
            {
                return VirtualHearingAid != null;

            }
        }

        private void FittingInstrument_MarketedHearingAidControllerChanged(object sender, EventArgs e)
        {
            // The property is refreshed even when there is no fitting condition to update.
            this.MarketedHearingAidController = this.FittingInstrument.MarketedHearingAidController;
            // The fitting condition is only updated once it exists.
            if (_myFittingCondition == null)
            {
                return;
            }

            _myFittingCondition?.SetMarketedHearingAidController(this.MarketedHearingAidController);
        }

        /// <summary>
        /// Does nothing when there is no aid or the lists already exist, so a repeat call
        /// subscribes nothing twice. The two lists are parallel: one entry per fitting preset, in
        /// FittingPresets order. GetPresetIndexFromAdjustment returns a position in these lists,
        /// and PresetIsEnabled is indexed by that position.
        /// </summary>
        protected virtual void InitializeSideContext()
        {
            if (VirtualHearingAid == null || EnvironmentAdjustments != null)
            {
                return;
            }

            EnvironmentAdjustments = new System.Collections.Generic.List<PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>>();
            PresetIsEnabled = new System.Collections.Generic.List<bool>();

            foreach (int preset in VirtualHearingAid.PresetConfiguration.FittingPresets)
            {
                PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> adj =
                    PresetUtils.GetEnvironmentsFeaturePreset(VirtualHearingAid, preset)?.Environment;
                adj.PositionChanged += EnvironmentAdjustment_PositionChanged;

                this.EnvironmentAdjustments.Add(adj);
                // Caches each preset's enabled state so the environment handler can tell when it
                // actually changes.
                this.PresetIsEnabled.Add(PresetUtils.IsPresetEnabled(VirtualHearingAid, preset));
            }

            // The feature and each of its adjustments may be absent; handlers are attached only to
            // those present.
            var fittingConfigFeature = this.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
            if (fittingConfigFeature != null)
            {
                if (fittingConfigFeature.IsScifEnabled != null)
                {
                    fittingConfigFeature.IsScifEnabled.PositionChanged += IsScifEnabled_PositionChanged;
                }
                if (fittingConfigFeature.IsPatientBleBlocked != null)
                {
                    fittingConfigFeature.IsPatientBleBlocked.PositionChanged += IsPatientBleBlocked_PositionChanged;
                }
            }
        }

        /// <summary>
        /// Clearing the lists lets a later InitializeSideContext rebuild them and subscribe again.
        /// </summary>
        public virtual void UninitializeSideContext()
        {
            UnbindFromInstrumentEvents();
            if (this.FittingInstrument != null)
            {
                this.FittingInstrument.MarketedHearingAidControllerChanged -= this.FittingInstrument_MarketedHearingAidControllerChanged;
            }
        }

        private void UnbindFromInstrumentEvents()
        {
            if (EnvironmentAdjustments != null)
            {
                foreach (PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> adj in EnvironmentAdjustments)
                {
                    adj.PositionChanged -= EnvironmentAdjustment_PositionChanged;
                }
                // Setting these to null is what lets InitializeSideContext run again.
                this.EnvironmentAdjustments = null;
                this.PresetIsEnabled = null;
            }

            // The ?. covers a context that never got an aid.
            var fittingConfigFeature = this.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>();
            if (fittingConfigFeature != null)
            {
                if (fittingConfigFeature.IsScifEnabled != null)
                {
                    fittingConfigFeature.IsScifEnabled.PositionChanged -= this.IsScifEnabled_PositionChanged;
                }
                if (fittingConfigFeature.IsPatientBleBlocked != null)
                {
                    fittingConfigFeature.IsPatientBleBlocked.PositionChanged -= this.IsPatientBleBlocked_PositionChanged;
                }
            }
        }

        /// <summary>
        /// Reads the fitting condition without a null check, so this holds only for a context built
        /// with one.
        /// </summary>
        public Application.FittingLogicCore.FittingInstrumentSource ContextInitializeInstrumentSource => this._myFittingCondition.GetContextInitializeInstrumentSource(this.Side);

        public bool WasSideOriginallyLive { get; private set; }
        protected System.Collections.Generic.List<PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>> EnvironmentAdjustments { get; private set; }
        protected System.Collections.Generic.List<bool> PresetIsEnabled { get; private set; }

        /// <summary>
        /// Returns the preset index for a given adjustment.
        /// </summary>
        /// <param name="adj">Adjustment object that determines the preset index.</param>
        /// <returns>Preset index value that corresponds to the given adjustment.</returns>
        private int GetPresetIndexFromAdjustment(PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> adj)
        {
            // Matches by reference and returns the list position, or -1 when the adjustment is not
            // in the list.
            int currentIdx = 0;
            foreach (PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> currentAdj in EnvironmentAdjustments)
            {
                if (adj == currentAdj)
                {
                    return currentIdx;
                }
                currentIdx++;
            }
            return -1;
        }

        /// <summary>
        /// Returns early only when the index is unchanged and no event is wanted; with the event
        /// requested it runs even for the same index, so PresetChanged still fires. The enabled
        /// state is read before and after the change, and the enabled event fires only if it
        /// differs. Example: moving from enabled preset 0 to disabled preset 2 raises
        /// OnCurrentPresetEnabledChanged.
        /// </summary>
        private async Task InitializePresetIndexAsync(int presetIndex, bool firePresetChangedEvent)
        {
            if (this.CurrentPresetIndex == presetIndex && !firePresetChangedEvent)
            {
                return;
            }
            var prevPresetIsEnabled = PresetUtils.IsPresetEnabled(VirtualHearingAid, this.CurrentPresetIndex);
            // ConfigureAwait(true) resumes on the captured context, so the events below are raised
            // there.
            await State.FittingDataManager.SetCurrentPresetIndexAsync(this.Side, presetIndex).ConfigureAwait(true);
            if (prevPresetIsEnabled != PresetUtils.IsPresetEnabled(VirtualHearingAid, this.CurrentPresetIndex))
            {
                this.OnCurrentPresetEnabledChanged();
            }
            if (firePresetChangedEvent)
            {
                State.FirePresetChanged(CurrentPresetIndex, this.Side.ToFittingSide());
            }
        }

        /// <summary>
        /// Raises this context's event first, then the model's.
        /// </summary>
        private void OnCurrentPresetEnabledChanged()
        {
            this._eventCurrentPresetEnabledChanged?.Invoke(this, EventArgs.Empty);
            State.FireCurrentPresetEnabledChanged(this.CurrentPresetIndex, EventArgs.Empty);
        }

        public async Task SetCurrentPresetIndexAsync(int presetIndex)
        {
            await InitializePresetIndexAsync(presetIndex, true).ConfigureAwait(false);
        }
        public async Task SetCurrentPresetIndexWithoutPresetChangedEventAsync(int presetIndex)
        {
            await InitializePresetIndexAsync(presetIndex, false).ConfigureAwait(false);
        }

        #endregion

        #region Crossplatform Events

        private WeakMulticastDelegate<EventHandler> _eventCurrentPresetEnabledChanged;
        [WeakEvent(nameof(_eventCurrentPresetEnabledChanged))]
        public event EventHandler CurrentPresetEnabledChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _eventCurrentPresetEnabledChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _eventCurrentPresetEnabledChanged, value);
            }
        }

        private WeakMulticastDelegate<EventHandler> _eventAnyPresetEnabledChanged;
        [WeakEvent(nameof(_eventAnyPresetEnabledChanged))]
        public event EventHandler AnyPresetEnabledChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _eventAnyPresetEnabledChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _eventAnyPresetEnabledChanged, value);
            }
        }

        /// <summary>
        /// The int argument is the list position of the preset whose environment changed.
        /// </summary>
        private WeakMulticastDelegate<Action<int>> _eventAnyPresetEnvironmentChanged;
        /// <summary>
        /// Fires when any preset has had its environment editing changed.
        /// </summary>
        [WeakEvent(nameof(_eventAnyPresetEnvironmentChanged))]
        public event Action<int> AnyPresetEnvironmentChanged
        {
            add
            {
                WeakMulticastDelegate<Action<int>>.Add(ref _eventAnyPresetEnvironmentChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<Action<int>>.Remove(ref _eventAnyPresetEnvironmentChanged, value);
            }
        }

        #endregion

        #region IFittingContext Implementation

        /// <summary>
        /// Each of these preset queries goes to the instrument on every call instead of using the
        /// cached PresetIsEnabled list.
        /// </summary>
        public bool IsCurrentPresetEnabled
        {
            get
            {
                return FittingInstrument.IsCurrentPresetEnabled();
            }
        }

        public bool IsPresetAtIndexEnabled(int presetIndex)
        {
            return FittingInstrument.IsPresetEnabled(presetIndex);
        }

        public int CurrentPresetIndex
        {
            get
            {
                return FittingInstrument.CurrentPresetIndex;
            }
        }

        /// <summary>
        /// Checks ProductPresets, whereas GetVisiblePresetIndices returns FittingPresets; the two
        /// are different collections.
        /// </summary>
        public bool ContainsPresetIndex(int idx)
        {
            return VirtualHearingAid.PresetConfiguration.ProductPresets.Contains(idx);
        }

        public bool ContainsEditablePresetIndex(int index)
        {
            // The editable set depends on whether a custom preset is loaded on the instrument.
            return PresetUtils.GetAllEditablePresets(this.FittingInstrument.IsCustomPresetLoaded(), VirtualHearingAid).Contains(index);
        }

        public bool ContainsVisiblePresetIndex(int idx)
        {
            return PresetUtils.ContainsVisiblePresetIndex(VirtualHearingAid, idx);
        }

        public System.Collections.Generic.IEnumerable<int> GetVisiblePresetIndices()
        {
            return VirtualHearingAid.PresetConfiguration.FittingPresets;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Converts the sender to its list position. The cached enabled flag is compared and
        /// updated, and the enabled events fire only on a real change; the current-preset event
        /// fires only when that position is the current preset. The environment-changed
        /// notifications fire on every call.
        /// </summary>
        private void EnvironmentAdjustment_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
        {
            int presetIndex = GetPresetIndexFromAdjustment(sender as PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>);

            if (this.PresetIsEnabled[presetIndex] != PresetUtils.IsPresetEnabled(VirtualHearingAid, presetIndex))
            {
                // Updating the cache means a later position change without an enabled transition
                // raises no enabled events.
                this.PresetIsEnabled[presetIndex] = PresetUtils.IsPresetEnabled(VirtualHearingAid, presetIndex);

                if (this.CurrentPresetIndex == presetIndex)
                {
                    this.OnCurrentPresetEnabledChanged();
                }

                _eventAnyPresetEnabledChanged?.Invoke(this, EventArgs.Empty);
            }

            // The model hears about environment changes only for the current preset; other presets
            // only raise AnyPresetEnvironmentChanged.
            if (this.CurrentPresetIndex == presetIndex)
            {
                State.OnCurrentMemoryEnvironmentChanged();
            }
            _eventAnyPresetEnvironmentChanged?.Invoke(presetIndex);
        }

        /// <summary>
        /// Looked up by Side on each access, so a replaced instrument is picked up without
        /// rebinding.
        /// </summary>
        public IFittingInstrument FittingInstrument => State.FittingDataManager.Instruments[this.Side];

        #endregion


        public PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName CurrentFittingFormula
        {
            get => this.FittingInstrument.ModelAndTargetParameters.FittingFormula;
            set => this.FittingInstrument.ModelAndTargetParameters.FittingFormula = value;
        }

        /// <summary>
        /// Returns false only when the experience-level prompt is declined, and true after the best
        /// fit has run. When the user agrees to streaming target matching, Targets is added to the
        /// session-note categories and a second TargetMatchStreaming pass follows. Both passes run
        /// inside one event transaction that carries the undo text and the session notes context.
        /// </summary>
        public bool TryExecuteBestFit(BestFitMode bestFitMode, BestFitPromptConditions promptConditions)
        {
            if (!State.PromptForExperienceLevelModificationIfApplicable(this.Side.ToFittingSide(), bestFitMode, promptConditions))
            {
                return false; // user chose not to proceed modifying experience level for hearing aid feature
            }

            var undoText = BestFitter.GetUndoTextForBestFitMode(bestFitMode);
            var shouldTargetMatchAudioStreamingAfterBestFit = State.ShouldTargetMatchAudioStreamingWithUserPrompt(this.Side.ToFittingSide(), bestFitMode);
            var sessionNotesSourceCategories = BestFitter.GetSessionAdjustmentCategoryForBestFitMode(bestFitMode);
            if (shouldTargetMatchAudioStreamingAfterBestFit)
            {
                sessionNotesSourceCategories |= SessionAdjustmentCategory.Targets;
            }
            // Stays null for modes that cover all presets, so the session note is tied to one
            // preset only in single modes.
            int? currentPresetIndex = null;
            if (bestFitMode.IsSingle())
            {
                currentPresetIndex = this.FittingInstrument.CurrentPresetIndex;
            }
            var adjustmentContext = new SessionNotesAdjustmentContext(new SessionNotesAdjustmentDetails(
                BestFitter.GetSessionNotesFeatureForBestFitMode(bestFitMode),
                BestFitter.GetUndoTextStringKeyForBestFitMode(bestFitMode),
                SessionAdjustmentCategory.Automatic,
                category: sessionNotesSourceCategories,
                presetIndex: currentPresetIndex), this.Side.ToFittingSide());

            using (FittingInstrument.CreateEventTransaction(new EventTransactionContext(TransactionType.ResetToDefaults)
            {
                SessionNotesAdjustmentContext = adjustmentContext,
                UndoText = undoText
            }))
            {
                DoBestFit(bestFitMode, false, FittingInstrument.BestFitter, null);
                if (shouldTargetMatchAudioStreamingAfterBestFit)
                {
                    DoBestFit(BestFitMode.TargetMatchStreaming, false, this.FittingInstrument.BestFitter, null);
                }
            }

            return true;
        }

        /// <summary>
        /// Dispatches on the mode; TargetMatchTinnitus ignores the binaural flag and guid, and any
        /// unlisted mode throws ArgumentOutOfRangeException.
        /// </summary>
        public void DoBestFit(BestFitMode bestFitMode, bool isBinauralBestFit, IBestFitter bestFitter, Guid? binauralGuid)
        {
            switch (bestFitMode)
            {
                case BestFitMode.BestFitSingle:
                    bestFitter.BestFitSingle(isBinauralBestFit, binauralGuid);
                    break;
                case BestFitMode.TargetMatchAll:
                    bestFitter.TargetMatchAll(isBinauralBestFit, binauralGuid);
                    break;
                case BestFitMode.BestFitAll:
                    bestFitter.BestFitAll(isBinauralBestFit, binauralGuid);
                    break;
                case BestFitMode.TargetMatchSingle:
                    bestFitter.TargetMatchSingle(isBinauralBestFit, binauralGuid);
                    break;
                case BestFitMode.TargetMatchTinnitus:
                    bestFitter.TargetMatchTinnitus();
                    break;
                case BestFitMode.TargetMatchStreaming:
                    bestFitter.TargetMatchStreaming(isBinauralBestFit, binauralGuid);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(bestFitMode));
            }
        }

        /// <summary>
        /// Both configuration handlers only pass the change on to the model.
        /// </summary>
        private void IsScifEnabled_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool> e)
        {
            this.State.FireScifStateChanged();
        }

        private void IsPatientBleBlocked_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool> e)
        {
            this.State.FireIsPatientBleBlockedChanged();
        }

    }
}
