/*
 * Presents and applies the fitting formula choice for each side of the currently loaded fitting,
 * and drives whether the formula options button can be used. On every application view change it
 * detaches from any director, then attaches to the new fitting view's director. While attached it
 * listens to state, instrument, audiogram and per-side formula events and re-raises property
 * notifications so the bound combo and options button stay current. A formula picked in the combo
 * is applied through TrySetFittingFormula, which builds session note and undo context, sets the
 * formula per side inside a binaural event transaction, and may run a best fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProFit.Application.MVC;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.FittingFormula;
using ProFit.Application.Main.Directors;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.DataTracking;
using ProFit.Framework.Utils;

using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

using ProFitStringEnums;

namespace ProFit.Application.Main.Toolbars
{
    /// <summary>
    /// Allows the user to select a fitting formula from a drop down list.
    /// </summary>
    public class FittingFormulaToolbarViewModel : FittingFormulaViewModelBase
    {
        /// <summary>
        /// Tracks the initialization state local to an instance of this type.
        /// Assists with how initialization gets performed when the <see cref="SetDirector"/> can be called many time during an app session.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// The director for the currently loaded fitting.
        /// Tracks SetDirector ownership and ensures only a single director at a time has an association with this 
        /// </summary>
        private FittingDirector _fittingDirector = null;
        #region Constructors

        /// <summary>
        /// Subscribes to the application's view changes for the instance's lifetime, so attaching
        /// and detaching directors happens here rather than through callers.
        /// </summary>
        public FittingFormulaToolbarViewModel()
        {
            // The options command can run only while the combo is enabled; the combo setter and
            // Refresh fire CanExecuteChanged so the command re-queries this lambda.
            FittingFormulaOptionsCommand = new DelegateCommand(ExecuteFittingFormulaOptionsCommand, (param) => {
                    return FittingFormulaComboEnabled;
            });

            // Ensure the fitting toolbar is properly cleant up when the director goes away.
			AppController.Instance.ViewChanged += AppController_ViewChanged;
        }

        private void AppController_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            // Detaching first on every view change keeps handlers from a previous fitting from
            // lingering. It also keeps SetDirector, which does not detach anything itself, from
            // stacking duplicate subscriptions.
            ClearDirector();
            // A director is attached only when the fitting is not being exited and the new view is
            // a FittingDirectorView; otherwise the toolbar stays cleared.
            if (!e.IsExitingFitting)
            {
                FittingDirectorView fittingView = e.NewView as FittingDirectorView;
                if (fittingView != null)
                {
                    SetDirector(fittingView.Director);
                }
            }
        }
        #endregion

        #region Event Handling

        private void FittingFormulaListManager_DefaultFittingFormulaListChanged(object sender, EventArgs e)
        {
            // A changed default formula list can change the available choices, so the full refresh
            // is re-run.
            Refresh();
        }

        private void SideFittingFormulaChanged(object sender, FittingFormulaChangedEventArgs e)
        {
            // Update Options icon overlay when fitting formula is changed remotely
            FittingFormulaAdjustmentChoice choice = FittingFormulaAdjustmentChoice.FromItem(FittingFormulaListManager.Instance.GetFittingFormulaItem(e.NewFittingFormula));
            // Rebuilds the selected choice for the side whose formula changed, using the list
            // manager's item for the new formula.
            InitializeSelectedFittingFormulaChoice(e.Side.ToFittingSide(), choice);

            if (e.Side == Side.Right)
            {
                OnPropertyChanged("RightFittingFormulaSelectedChoice");
            }
            if (e.Side == Side.Left)
            {
                OnPropertyChanged("LeftFittingFormulaSelectedChoice");
            }
            // The binaural choice and option availability are raised on every change, whichever
            // side it came from.
            OnPropertyChanged("BinauralFittingFormulaSelectedChoice");
            OnPropertyChanged("FittingFormulaOptionsIsAvailable");
        }

        private void FittingDataManager_AudiogramChanged(object sender, EventArgs e)
        {
            // An audiogram change triggers a full refresh of the choices and enabled states.
            Refresh();
        }

        private void FittingDataManager_InstrumentChanged(object sender, SideEventArgs e)
        {
            // the inst may have changed to use a different fitting formula
            FittingFormulaName currentFittingFormula = Instruments[e.Side.ToSide()].ModelAndTargetParameters.FittingFormula;
            // Reads the formula from the instrument now on that side, so a replaced instrument's
            // own formula becomes the selected choice before the refresh.
            FittingFormulaItem newMenuItem = FittingFormulaListManager.Instance.GetFittingFormulaItem(currentFittingFormula);
            this.InitializeSelectedFittingFormulaChoice(e.Side, FittingFormulaAdjustmentChoice.FromItem(newMenuItem));
            this.Refresh();
        }

        private void State_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
        {
            // Refresh the visibilty of the popup when the MemoryClass changes.
            OnPropertyChanged("IsCurrentMemoryMusic");
			// Both properties read the current preset, so both are re-raised when the memory
			// environment changes.
			OnPropertyChanged("FittingFormulaOptionsIsAvailable");
        }

        /// <summary>
        /// Responsible for updating the visibilty of the popup when the current memory changes.
        /// </summary>
        private void State_MemoryChanged(int memoryIndex, FittingSide side)
        {
            // A preset switch can move into or out of a dedicated music preset, which gates option
            // availability.
            OnPropertyChanged("IsCurrentMemoryMusic");
			OnPropertyChanged("FittingFormulaOptionsIsAvailable");
        }

        /// <summary>
        /// Yields false when no instruments are attached, because the null-conditional call falls
        /// through to the false default; ClearDirector sets Instruments to null.
        /// </summary>
        public bool IsCurrentMemoryMusic
        {
            get
            {
                // Evaluates the current fitting instruments, if any of them
                // is showing the music program, then the result will be true
                // otherwise it will be false.
                return Instruments?.Either((fi, side) =>
                    PresetUtils.IsDedicatedMusicPreset(fi.VirtualHearingAid, fi.CurrentPresetIndex)) ?? false;
            }
        }
        #endregion

        /// <summary>
        /// True only when a director is attached, a side yielded for the current side has the
        /// Dslio5Rule formula, and the current memory is not a dedicated music preset. Example:
        /// current side yields Left and Right, Left has Dslio5Rule, and no music preset is shown,
        /// so the result is true.
        /// </summary>
        public bool FittingFormulaOptionsIsAvailable
        {
            get
            {
                if (_fittingDirector == null)
                {
                    return false;
                }

                bool result = false;

                IEnumerable<Side> sides = new SideHelper(_fittingDirector.State.CurrentSide).SingleDormerex2SideIterator;
                foreach (Side currSide in sides)
                {
                    FittingFormulaName currentFittingFormula = _fittingDirector.State.SideContexts[currSide].CurrentFittingFormula;
                    // The !result guard means the first match fixes the result at true. The music
                    // check does not depend on currSide, so it gives the same answer on every
                    // pass.
                    if (!result && currentFittingFormula == FittingFormulaName.Dslio5Rule && !this.IsCurrentMemoryMusic)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        #region Interface Implementation : IAppDirectable

        /// <summary>
        /// Requires a non-null director whose State and FittingDataManager are set. It copies the
        /// data manager's left and right instruments into Instruments before LeftFI and RightFI are
        /// used below. It must follow a ClearDirector, as the view-change handler does, or handlers
        /// are added twice.
        /// </summary>
        public void SetDirector(FittingDirector fittingDirector)
        {
            _fittingDirector = fittingDirector;

            FittingDataManager fittingDataMgr = _fittingDirector.State.FittingDataManager;
            
            var fittingFormulaListManager = FittingFormulaListManager.Instance;
            var targetTabUserPrefs = new TargetTabUserPreferencesFacade();

            base.Instruments = new Pair<IFittingInstrument>(fittingDataMgr.Instruments.Left, fittingDataMgr.Instruments.Right);

            // The list manager is a singleton that ClearDirector never unsubscribes from, so this
            // flag limits that subscription to the first SetDirector call on this instance.
            if (!_initialized)
            {
                Initialize();
            }

            _fittingDirector.State.PresetChanged += State_MemoryChanged;
            _fittingDirector.State.CurrentMemoryEnvironmentChanged += State_CurrentMemoryEnvironmentChanged;
            _fittingDirector.State.SideChanged += State_SideChanged;
            
            this.LeftFI.ModelAndTargetParameters.FittingFormulaChanged += SideFittingFormulaChanged;
            this.RightFI.ModelAndTargetParameters.FittingFormulaChanged += SideFittingFormulaChanged;

            fittingDataMgr.AudiogramChanged += FittingDataManager_AudiogramChanged;
            fittingDataMgr.InstrumentChanged += FittingDataManager_InstrumentChanged;
            

            // Seeds each side that has a hearing aid with its current formula as the selected
            // choice.
            foreach (SideContext context in _fittingDirector.State.SideContexts.Enumerate())
            {
                IVirtualHearingAid hearingAid = context.VirtualHearingAid;
                if (hearingAid != null)
                {
                    FittingFormulaName fittingFormula = context.CurrentFittingFormula;
                    // A formula unknown to the list manager is replaced on the side context by the
                    // default derived from the aid's patient info and fitting configuration. The
                    // undo stacks are cleared after that substitution.
                    if (!fittingFormulaListManager.AllFittingFormulas.ContainsKey(fittingFormula))
                    {
                        IFittingConfigurationFeature fittingConfig = hearingAid.GetComponent<IFittingConfigurationFeature>();
                        IPatientInformationFeature patientInfo = hearingAid.GetComponent<IPatientInformationFeature>();

                        context.CurrentFittingFormula = fittingFormulaListManager.GetDefaultFittingFormula(patientInfo, fittingConfig, null, null);
                        GlobalFittingData.Instance.UndoMgr.ClearStacks();

                        fittingFormula = context.CurrentFittingFormula;
                    }

                    var tempItem = fittingFormulaListManager.GetFittingFormulaItem(fittingFormula);
                    this.InitializeSelectedFittingFormulaChoice(context.Side.ToFittingSide(), FittingFormulaAdjustmentChoice.FromItem(tempItem));
                }
            }
            // Refresh runs only after every side's choice is seeded, so the notifications see the
            // final selections.
            Refresh();
        }

        public void ClearDirector()
        {
            // Handlers are removed only when there is a director with state, so this is a no-op on
            // the first view change when nothing is attached yet.
            if (_fittingDirector != null && _fittingDirector.State != null)
            {
                _fittingDirector.State.PresetChanged -= State_MemoryChanged;
                _fittingDirector.State.CurrentMemoryEnvironmentChanged -= State_CurrentMemoryEnvironmentChanged;
                _fittingDirector.State.SideChanged -= State_SideChanged;
                
                _fittingDirector.State.FittingDataManager.AudiogramChanged -= FittingDataManager_AudiogramChanged;
                _fittingDirector.State.FittingDataManager.InstrumentChanged -= FittingDataManager_InstrumentChanged;
            
                // LeftFI and RightFI still resolve here because Instruments is cleared only
                // afterwards.
                this.LeftFI.ModelAndTargetParameters.FittingFormulaChanged -= SideFittingFormulaChanged;
                this.RightFI.ModelAndTargetParameters.FittingFormulaChanged -= SideFittingFormulaChanged;
            }

            _fittingDirector = null;
            Instruments = null;

            // With the director and instruments gone, the refresh makes the combo, options
            // availability and music flag all read as false.
            Refresh();
        }

        #endregion
        public override FittingSide CurrentSide
        {
            get
            {
                // Falls back to Undefined when no director is attached.
                return _fittingDirector?.State.CurrentSide ?? ProFit.Framework.Components.FittingSide.Undefined;
            }
        }

        public override bool FittingFormulaComboEnabled
        {
            get
            {
                // Both the base flag and the director's FittingFormula feature must allow it; with
                // no director the null-coalesce gives false.
                return (base.FittingFormulaComboEnabled && (_fittingDirector?.IsFeatureAvailable(FittingFeatures.FittingFormula) ?? false));
            }
            set
            {
                base.FittingFormulaComboEnabled = value;
                // Keeps the options command's enabled state in step with the combo.
                this.FittingFormulaOptionsCommand.FireCanExecuteChanged();
            }
        }

        protected override void State_SideChanged(object sender, EventArgs e)
        {
            // A side switch changes which sides FittingFormulaOptionsIsAvailable inspects and
            // which preset is current, so both are re-raised after the base handling.
            base.State_SideChanged(sender, e);
            OnPropertyChanged("FittingFormulaOptionsIsAvailable");
            OnPropertyChanged("IsCurrentMemoryMusic");
        }

        protected override bool AddListSeparator
        {
            get
            {
                // Requests a separator in the choice list built by the base class.
                return true;
            }
        }

        protected override void Refresh()
        {
            // The base refresh runs first, so the notifications below read the updated state.
            base.Refresh();

            this.OnPropertyChanged("FittingFormulaComboEnabled");
            OnPropertyChanged("FittingFormulaOptionsIsAvailable");
            OnPropertyChanged("IsCurrentMemoryMusic");

            this.FittingFormulaOptionsCommand.FireCanExecuteChanged();
        }

        protected override bool TrySetFittingFormula(FittingSide side, NGIOptionAdjustmentChoice<FittingFormulaName> fittingFormula)
        {
            // A null choice or an Undefined formula is rejected without any change. Every other
            // path applies the formula and returns true.
            if (fittingFormula == null || fittingFormula.Position == FittingFormulaName.Undefined)
            {
                return false;
            }

            // The busy cursor covers the whole update, including any best fit.
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
            {
                string undoText = string.Empty;
                // With the best-fit-on-formula-change preference on, the undo text gets the best
                // fit text as a prefix before the formula text.
                undoText = _fittingDirector.State.TargetUserPreferences.BestFitFormulaChange ? (BestFitter.GetUndoTextForBestFitMode(BestFitMode.ZenrovioBestFit) + " - " + CommonFittingDataFunctions.GetFittingFormulaUndoText(fittingFormula.Position)) : CommonFittingDataFunctions.GetFittingFormulaUndoText(fittingFormula.Position);
                FittingSide adjustmentSide = _fittingDirector.State.CurrentSide;
                // In binaural mode a single-side request still applies to both sides when the
                // choice is in that side's list and differs from the other side's formula.
                // Otherwise the adjustment narrows to that side. Example: Binaural, side Right,
                // choice X, Left already X gives false, so only Right is set.
                if (adjustmentSide == ProFit.Framework.Components.FittingSide.Binaural && side.IsSingleSide())
                {
                    // Check if the selected fitting formula from the appropriate side --they can vary in case of start from the right and pressing
                    // the left-all button for example.
                    var sideChoices = (side == ProFit.Framework.Components.FittingSide.Right) ? this.RightFittingFormulaChoices : this.LeftFittingFormulaChoices;
                    var inactiveInstrumentafi = Instruments[ProFit.Framework.Components.FittingSideExtensions.OtherSide(side).ToSide()].ModelAndTargetParameters.FittingFormula;
                    bool currentSideIsSelected = sideChoices.Contains(fittingFormula) && (inactiveInstrumentafi != fittingFormula.Position);
                    if (!currentSideIsSelected)
                    {
                        // That's not the currently selected side, so the setting is entered manually
                        adjustmentSide = side;
                    }
                }

                var newFittingFormulaLocalizedString = FittingFormulaListManager.Instance.GetFittingFormulaItem(fittingFormula.Position)?.ToString() ?? string.Empty;
                var localizedAdjustmentChange = new Pair<(string Previous, string Current)>();
                var normalizedAdjustmentChange = new Pair<(string Previous, string Current)>();
                var adjustmentHashCodes = new Pair<List<int>>();
                // Captures each affected side's previous and new formula, as localized and plain
                // strings, plus its current adjustment hash code. This happens before any
                // assignment, so the session note has the real before values. A formula with no
                // list item gives an empty localized string.
                adjustmentSide.DoForApplicableDORMEREX2Sides(singleSide =>
                {
                    var previousFittingFormula = Instruments[singleSide].ModelAndTargetParameters.FittingFormula;
                    var previousFittingFormulaLocalizedString = FittingFormulaListManager.Instance.GetFittingFormulaItem(previousFittingFormula)?.ToString() ?? string.Empty;
                    localizedAdjustmentChange[singleSide] = (previousFittingFormulaLocalizedString, newFittingFormulaLocalizedString);
                    normalizedAdjustmentChange[singleSide] = (previousFittingFormula.ToString(), fittingFormula.Position.ToString());
                    adjustmentHashCodes[singleSide] = new List<int>() { Instruments[singleSide].ModelAndTargetParameters.FittingFormulaAdjustmentHashCode.Value };
                });

                // A change counts as guided when the best-fit preference is on or the target is
                // Dslio5Rule. Guided changes are logged as guided gain adjustments and trigger a
                // best fit below.
                bool isGuided = _fittingDirector.State.TargetUserPreferences.BestFitFormulaChange || fittingFormula.Position == FittingFormulaName.Dslio5Rule;
                var beforeAfterAdjustmentInfo = new BeforeAfterSessionNotesAdjustmentContext(new SessionNotesAdjustmentDetails(SessionNotesFeature.Fitting, ProFitStringKeys.SessionNotesPresetAdjustment_FittingFormulaChanged, SessionAdjustmentCategory.AdjustmentOnly, null, isGuided ? SessionAdjustmentCategory.GuidedGainAdjustment : SessionAdjustmentCategory.AdjustmentOnly), adjustmentSide, adjustmentHashCodes, localizedAdjustmentChange, normalizedAdjustmentChange);

                FittingDataManager fittingDataMgr = _fittingDirector.State.FittingDataManager;
                // The formula assignments and any best fit run inside one binaural transaction
                // that carries the undo text and session note context.
                using (fittingDataMgr.CreateBinauralEventTransaction(new EventTransactionContext(TransactionType.FittingFormulaChange)
                {
                    SessionNotesAdjustmentContext = beforeAfterAdjustmentInfo,
                    UndoText = undoText
                }))
                {
                    BasicLogManager.GetLogger(GetType()).Info($"Fitting Formula --> {fittingFormula.Position}".MakeSummaryString());

                    // Binaural includes both sides; a narrowed single side sets only that
                    // instrument.
                    if (adjustmentSide.IsSideIncluded(FittingSide.Left))
                    {
                        LeftFI.ModelAndTargetParameters.FittingFormula = fittingFormula.Position;
                    }
                    if (adjustmentSide.IsSideIncluded(FittingSide.Right))
                    {
                        RightFI.ModelAndTargetParameters.FittingFormula = fittingFormula.Position;
                    }

                    if (isGuided)
                    {
                        // The best fit runs on the same side or sides that were adjusted, with
                        // prompts for single-fit loss differences and binaural gain loss.
                        _fittingDirector.State.TryExecuteBestFit(adjustmentSide, BestFitMode.ZenrovioBestFit, BestFitPromptConditions.PromptForSingleFitLossDifference | BestFitPromptConditions.PromptForBinauralGainLoss);
                    }
                }
                return true;
            }
        }

        private void Initialize()
        {
            var fittingFormulaListManager = FittingFormulaListManager.Instance;
            // Subscribes this instance to the singleton list manager's change event and records
            // that this has been done.
            fittingFormulaListManager.DefaultFittingFormulaListChanged += FittingFormulaListManager_DefaultFittingFormulaListChanged;
            _initialized = true;
        }

        #region Commands/Properties
        /// <summary>
        /// Assigned once in the constructor; the setter is protected so derived types can replace
        /// it.
        /// </summary>
        public DelegateCommand FittingFormulaOptionsCommand
        {
            get; protected set;
        }

        private void ExecuteFittingFormulaOptionsCommand(object parameter)
        {
            // Records the click under a fixed label before navigating to the fitting formula
            // options panel.
            TrackData.ToolbarItemClicked("Fitting Formula Options");
            AppController.Instance.NavigateToFitting(FittingViewType.FittingFormulaOptionsAdvPanel);
        }
        #endregion
    }
}
