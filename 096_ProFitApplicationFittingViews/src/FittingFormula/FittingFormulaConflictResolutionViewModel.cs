/*
 * Provides a choice item for fitting-formula pickers and a dialog view model that compares each
 * side's fitting formula with the user's default adult formula. When the view model is created, it
 * collects the sides that are flagged for conflict checking and whose formula differs from the
 * default. From those sides it derives ConflictSide, the header text and the two labels shown to
 * the user. The user picks current or default through two commands and can toggle remembering the
 * choice. Continue then stores the preference if asked, turns off further conflict checks, applies
 * the default formula with a best fit when default was chosen, tracks the outcome and raises
 * CloseCommandExecuted; Cancel only raises the close event.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingFormula
{
    /// <summary>
    /// A fitting-formula option whose Position holds the formula and whose Name holds the display
    /// text.
    /// </summary>
    public class FittingFormulaAdjustmentChoice : OptionAdjustmentChoice<FittingFormulaName>
    {
        /// <summary>
        /// The tooltip is non-empty in only one case: the choice is disabled and its position is
        /// Dslio5Rule. Every other combination returns an empty string.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if (!IsEnabled && Position == FittingFormulaName.Dslio5Rule)
                {
                    return UITranslator.GetString(ProFitStringKeys.HdLibMinUCLRequired);
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// An empty placeholder choice: an Undefined formula, an empty name, and enabled.
        /// </summary>
        public FittingFormulaAdjustmentChoice()
        {
            Position = FittingFormulaName.Undefined;
            Name = "";
            IsEnabled = true;
        }

        public FittingFormulaAdjustmentChoice(FittingFormulaName fittingFormula, string displayString, bool isEnabled = true)
        {
            Position = fittingFormula;
            Name = displayString;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// A null item gives the Undefined placeholder instead of throwing. Otherwise the item's
        /// formula and its ToString text become an enabled choice.
        /// </summary>
        public static FittingFormulaAdjustmentChoice FromItem(FittingFormulaItem fittingFormulaItem)
        {
            if (fittingFormulaItem != null)
            {
                return new FittingFormulaAdjustmentChoice(fittingFormulaItem.FittingFormula, fittingFormulaItem.ToString(), true);
            }

            return new FittingFormulaAdjustmentChoice();
        }
    }
}

namespace ProFit.Application.FittingViews.FittingFormulaConflict
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, so every dialog starts with a
    /// fresh selection and fresh collected sides.
    /// </summary>
    [Export, PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class FittingFormulaConflictResolutionViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Tracks which button the user pressed; None keeps Continue disabled.
        /// </summary>
        private enum CurrentSelection
        {
            None,
            Current,
            Default
        }

        private IBestFitProvider _bestfitter;

        /// <summary>
        /// The default adult formula read from preferences; every side's formula is compared
        /// against it.
        /// </summary>
        private PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName _defaultFF = PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName.Undefined;
        /// <summary>
        /// These three per-side pairs are filled only for sides found in conflict; other sides keep
        /// the values set at the start of RefreshViewModel.
        /// </summary>
        private Pair<FittingFormulaName> _conflictingFFs;
        private Pair<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature> _fittingConfigurations;
        private Pair<IDeviceModel> _deviceModels;
        private CurrentSelection _currentSelection;

        /// <summary>
        /// The constructor loads all state right away, so the labels and ConflictSide are ready
        /// before the view binds to them.
        /// </summary>
        [ImportingConstructor]
        public FittingFormulaConflictResolutionViewModel(IFittingViewModelContext context, IBestFitProvider bestfitter)
            : base(context)
        {
            _bestfitter = bestfitter;
            RefreshViewModel();
        }

        /// <summary>
        /// One time load of data and settings based on preferences and current fitting
        /// It it the responsibility of the caller to determine whether or not prompting
        /// is warranted
        /// </summary>
        public void RefreshViewModel()
        {
            var fittingFormulaPreferences = new FittingTargetUserPreferencesFacade();
            _defaultFF = fittingFormulaPreferences.TargetPrefs.DefaultAdultFittingFormula;

            // Resetting the pairs first means a repeated refresh cannot keep a side that is no
            // longer in conflict.
            _conflictingFFs = new(FittingFormulaName.Undefined, FittingFormulaName.Undefined);
            _fittingConfigurations = new();
            _deviceModels = new();

            var sideHelper = new SideHelper();
            // Visits each single side, reading its instrument's fitting configuration and device
            // model.
            foreach (var side in SupportedSide.GetDormerex2SingleSideIterator())
            {
                var adjustableInstrument = Instruments[side];
                var vha = adjustableInstrument.VirtualHearingAid;
                var deviceModel = adjustableInstrument.CommServices.CommunicationsManager.GetDeviceModel(side);

                var fittingConfiguration = vha.GetComponent<IFittingConfigurationFeature>();
                //Ignore for sides that have fittingConfigration.CheckForFittingFormulaConflict = False or whose formula already matches the default
                if (fittingConfiguration.CheckForFittingFormulaConflict && fittingConfiguration.FittingFormula.Position != _defaultFF)
                {
                    // Each conflicting side is added to the helper, which combines the added sides
                    // into ConflictSide.
                    sideHelper.Add(side);

                    _conflictingFFs.SetValue(side, fittingConfiguration.FittingFormula.Position);
                    _fittingConfigurations.SetValue(side, fittingConfiguration);
                    _deviceModels.SetValue(side, deviceModel);
                }
            }
            ConflictSide = sideHelper.Side;

            // The generic header stays only when ConflictSide is neither Left nor Right alone, for
            // example when both sides are in conflict.
            HeaderText = UITranslator.GetString(ProFitStringKeys.DifferentFittingFormulasInCurrentFitting);
            if (ConflictSide == FittingSide.Left)
            {
                HeaderText = UITranslator.GetString(ProFitStringKeys.WouldYouLikeToResetTheLeadFittingFormulaWithTheDefault);
            }
            else if (ConflictSide == FittingSide.Right)
            {
                HeaderText = UITranslator.GetString(ProFitStringKeys.WouldYouLikeToResetTheLagFittingFormulaWithTheDefault);
            }

            string defaultFFString = UITranslator.GetString(ProFitStringKeys.DefaultFittingFormulaForNewPatients);
            // True only when both sides conflict and their formulas differ from each other. Two
            // sides with the same non-default formula take the single-label path.
            bool isConflictingDifference = ConflictSide == FittingSide.Binaural &&
                _conflictingFFs.GetValue(FittingSide.Right) != _conflictingFFs.GetValue(FittingSide.Left);
            // Left is preferred whenever it is included. For example, a Binaural conflict with
            // equal formulas is labelled from the left configuration.
            FittingSide side_default = ConflictSide.IsSideIncluded(FittingSide.Left) ? FittingSide.Left : FittingSide.Right;
            if (isConflictingDifference)
            {
                // Right is labelled "Lag" and Left "Lead", matching the header texts chosen above
                // for each single side.
                var lag = _fittingConfigurations.Right.FittingFormula;
                var lead = _fittingConfigurations.Left.FittingFormula;

                CurrentFFLabel = string.Format(CultureInfo.InvariantCulture, "({0}) {1}, ({2}) {3}: {4}",
                    UITranslator.GetString(ProFitStringKeys.Lag),
                    lag.GetCatLabelForCurrentPosition(),
                    UITranslator.GetString(ProFitStringKeys.Lead),
                    lead.GetCatLabelForCurrentPosition(),
                    defaultFFString);
            }
            else
            {
                // Both sides share one formula here, or only one side conflicts, so a single
                // side's label is enough.
                var ff = _fittingConfigurations[side_default].FittingFormula;

                CurrentFFLabel = string.Format(CultureInfo.InvariantCulture, "{0}: {1}",
                    ff.GetCatLabelForCurrentPosition(),
                    defaultFFString);
            }
            // The chosen side's configuration turns _defaultFF into its label, even though that
            // formula is not the side's current position.
            DefaultFFLabel = string.Format(CultureInfo.InvariantCulture, "{0}: {1}",
                _fittingConfigurations[side_default].FittingFormula.GetCatLabelForPosition(_defaultFF),
                UITranslator.GetString(ProFitStringKeys.DefaultPrescriptiveFormula));
        }

        /// <summary>
        /// These label and header properties are set only in RefreshViewModel and raise no change
        /// notifications.
        /// </summary>
        public FittingSide ConflictSide { get; set; }
        public string HeaderText { get; set; }
        public string CurrentFFLabel { get; set; }
        public string DefaultFFLabel { get; set; }

        #region Use Current/Default FF Commmand

        private DelegateCommand _useCurrentFFCommand = null;
        /// <summary>
        /// The command is created on first access and then reused, so bindings always see the same
        /// instance.
        /// </summary>
        public DelegateCommand UseCurrentFFCommand
        {
            get
            {
                return _useCurrentFFCommand ??
                       (_useCurrentFFCommand = new DelegateCommand(ExecuteUseCurrentFF));
            }
        }

        /// <summary>
        /// Both IsCurrent and IsDefault are raised because they come from one field and change
        /// together. Continue is re-evaluated because it is disabled until some choice exists.
        /// </summary>
        private void ExecuteUseCurrentFF(object parameter)
        {
            _currentSelection = CurrentSelection.Current;
            this.OnPropertyChanged(nameof(IsCurrent));
            this.OnPropertyChanged(nameof(IsDefault));
            this.ContinueCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// IsCurrent and IsDefault are mutually exclusive; both are false until a button is
        /// pressed.
        /// </summary>
        public bool IsCurrent { get { return (_currentSelection == CurrentSelection.Current); } }

        private DelegateCommand _useDefaultFFCommand = null;
        public DelegateCommand UseDefaultFFCommand
        {
            get
            {
                return _useDefaultFFCommand ??
                       (_useDefaultFFCommand = new DelegateCommand(ExecuteUseDefaultFF));
            }
        }

        private void ExecuteUseDefaultFF(object parameter)
        {
            _currentSelection = CurrentSelection.Default;
            this.OnPropertyChanged(nameof(IsCurrent));
            this.OnPropertyChanged(nameof(IsDefault));
            this.ContinueCommand.FireCanExecuteChanged();
        }

        public bool IsDefault { get { return (_currentSelection == CurrentSelection.Default); } }
        #endregion

        #region Remember Preference Command

        private DelegateCommand _rememberPrefCommand = null;
        public DelegateCommand RememberPrefCommand
        {
            get
            {
                return _rememberPrefCommand ??
                       (_rememberPrefCommand = new DelegateCommand(ExecuteRememberPref));
            }
        }

        /// <summary>
        /// Each call flips the flag, so the bound checkbox toggles it on and off.
        /// </summary>
        private void ExecuteRememberPref(object parameter)
        {
            _rememberPref = !_rememberPref;
            this.OnPropertyChanged(nameof(RememberPref));
        }

        private bool _rememberPref = false;
        public bool RememberPref { get { return _rememberPref; } }
        #endregion

        #region Cancel Command

        private DelegateCommand _cancelCommand = null;
        public DelegateCommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new DelegateCommand(ExecuteCancel));
            }
        }

        /// <summary>
        /// Closes with isCanceled true and leaves formulas, preferences and conflict flags
        /// untouched.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            FireCloseCommandExecuted(true);
        }
        #endregion

        #region Continue Command

        private DelegateCommand _continueCommand = null;
        public DelegateCommand ContinueCommand
        {
            get
            {
                return _continueCommand ??
                       (_continueCommand = new DelegateCommand(ExecuteContinue, CanExecuteContinue));
            }
        }

        /// <summary>
        /// Continue stays disabled until the user picks Current or Default.
        /// </summary>
        private bool CanExecuteContinue(object parameter) { return _currentSelection != CurrentSelection.None; }

        private void ExecuteContinue(object parameter)
        {
            // With the preference remembered, future conflicts are ignored and resolved using the
            // stored use-default choice, committed at once.
            if (RememberPref)
            {
                bool useDefaultFlag = (_currentSelection == CurrentSelection.Default);
                var userPreferenceFacade = new TargetAccessUserPreferencesFacade();
                userPreferenceFacade.IgnoreFittingFormulaConflictFlag = true;
                userPreferenceFacade.IgnoreFittingFormulaConflictFlagUseDefault = useDefaultFlag;
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
            }

            // The tracking record always marks the resolution as manual, because it comes from
            // this dialog.
            var trackingData = new FittingFormulaConflictData()
            {
                ResolutionWasManual = true
            };
            // Only device models with a fitting configuration are changed, and they are cast to
            // DeviceModel to reach the settable flag.
            foreach (var devModel in _deviceModels.Where(x => x.FittingConfiguration != null))
            {
                //This so that the user does not get prompted for this again
                ((DeviceModel)devModel).FittingConfiguration.CheckForFittingFormulaConflict = false;
            }

            foreach (var side in _fittingConfigurations.NonDefaultSide.GetSingleDormerex2SideIterator())
            {
                if (side == Side.Left)
                {
                    trackingData.LeftBefore = _fittingConfigurations[side].FittingFormula.GetCatLabelForCurrentPosition();
                }
                else
                {
                    trackingData.RightBefore = _fittingConfigurations[side].FittingFormula.GetCatLabelForCurrentPosition();
                }
            }

            // Choosing Current changes no formula; only the tracking, the flag reset and the close
            // below happen.
            if (_currentSelection == CurrentSelection.Default)
            {
                //Make fitting formula changes
                foreach (var side in ConflictSide.GetDormerex2SingleSideIterator())
                {
                    // Only the sides in ConflictSide get the default formula; a side that already
                    // matched is left alone.
                    this.GetInstrument(side).ModelAndTargetParameters.FittingFormula = _defaultFF;
                }
                // A binaural conflict refits both sides together (BestFitAll), while a single-side
                // conflict uses BestFitSingle.
                _bestfitter.DoBestFit(ConflictSide, ConflictSide == FittingSide.Binaural ? BestFitMode.BestFitAll : BestFitMode.BestFitSingle);
            }

            foreach (var side in _fittingConfigurations.NonDefaultSide.GetSingleDormerex2SideIterator())
            {
                if (side == Side.Left)
                {
                    trackingData.LeftBefore = _fittingConfigurations[side].FittingFormula.GetCatLabelForCurrentPosition();
                }
                else
                {
                    trackingData.RightBefore = _fittingConfigurations[side].FittingFormula.GetCatLabelForCurrentPosition();
                }
            }

            // Tracking runs for both choices, after any formula change and best fit.
            TrackData.TrackFittingFormulaConflict(trackingData);

            // Closes with isCanceled false so the owner knows the dialog was confirmed.
            FireCloseCommandExecuted(false);
        }

        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;
        /// <summary>
        /// The event is raised only if a handler is attached; the argument tells cancel from
        /// continue.
        /// </summary>
        private void FireCloseCommandExecuted(bool isCanceled)
        {
            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(isCanceled));
        }
        #endregion
    }
}
