/*
 * Drives a binaural fine-tuning screen in two modes. Basic mode shows four up/down adjustments
 * (all, loud, soft and max output sounds), rebuilt for the selected frequency ranges. Advanced
 * mode lets the user pick one level from VisibleAdvancedModelingData. That pick is stored as
 * _currentAdvancedAdjustmentGetter and rebuilds AdvancedAdjustmentsContext with one left/right
 * context per frequency range. The same getter decides which modeling curves are drawn and which
 * curves the visual cues service highlights. Frequency selection, hover and preview commands push
 * selected or hovered indices to that service, while subclasses supply the model input source and
 * navigation commands.
 */
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using ProFitStringKeys = ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.FineTuning
{
    /// <summary>
    /// Abstract: derived classes supply GetModelInputSource and the three navigation command
    /// factories.
    /// </summary>
    public abstract class FineTuningViewModel : FrequencyRangeFittingViewModel
    {
        /// <summary>
        /// Its getter delegates fetch adjustments and also act as identity keys. Several methods
        /// compare a delegate with these getters using ==, which for delegates matches on target
        /// and method, so only getters bound to this same settings object compare equal.
        /// </summary>
        private readonly FineTuningAdjustmentSettings _adjustmentSettings;

        /// <summary>
        /// Static, so every instance shares it. MaxOutputDataFactory reads its max output flag, and
        /// SetActive/SetInactive attach and detach a handler on it; a missing SetInactive would
        /// leave this instance referenced from the static event.
        /// </summary>
        private static GeneralTabUserPreferencesFacade UserPrefs = new GeneralTabUserPreferencesFacade();

        private readonly HiddenUserPreferencesFacade _hiddenUserPreferencesFacade = new HiddenUserPreferencesFacade();


        #region UpDownAdjustmentNames

        /// <summary>
        /// These names are the keys used with the visual cues service, UpDownContextDictionary and
        /// data tracking events.
        /// </summary>
        public const string AllGainsAdjustmentName = "AllGains";
        public const string GainSoftAdjustmentName = "GainSoft";
        /// <summary>
        /// The moderate level's key text is "GainAverage", so anything matching on text must use
        /// this value rather than the constant's name.
        /// </summary>
        public const string GainModerateAdjustmentName = "GainAverage";
        public const string GainLoudAdjustmentName = "GainLoud";
        public const string MaxOutputAdjustmentName = "MaxOutput";
        /// <summary>
        /// A combined level: TranslateAdjustmentPrefix expands it to the soft, moderate and loud
        /// names when curves are marked.
        /// </summary>
        public const string Opal2All_AdjustmentName = "Opal2All";

        #endregion

        #region UpDownAdjustment ViewModels [Basic]

        private ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel _GainForAllSoundsAdjustment;

        /// <summary>
        /// Refreshes replace this instance rather than change it, and the private setter raises the
        /// change so bindings pick up the new object.
        /// </summary>
        public ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel GainForAllSoundsAdjustment
        {
            get { return _GainForAllSoundsAdjustment; }
            private set { _GainForAllSoundsAdjustment = value; this.OnPropertyChanged("GainForAllSoundsAdjustment"); }
        }
        private ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel _GainForLoudSoundsAdjustment;

        public ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel GainForLoudSoundsAdjustment
        {
            get { return _GainForLoudSoundsAdjustment; }
            private set { _GainForLoudSoundsAdjustment = value; this.OnPropertyChanged("GainForLoudSoundsAdjustment"); }
        }
        private ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel _GainForSoftSoundsAdjustment;

        public ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel GainForSoftSoundsAdjustment
        {
            get { return _GainForSoftSoundsAdjustment; }
            private set { _GainForSoftSoundsAdjustment = value; this.OnPropertyChanged("GainForSoftSoundsAdjustment"); }
        }
        private ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel _MaxOutputAdjustment;

        public ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel MaxOutputAdjustment
        {
            get { return _MaxOutputAdjustment; }
            private set
            {
                _MaxOutputAdjustment = value; this.OnPropertyChanged("MaxOutputAdjustment");
            }
        }
        private bool _isGainMode;

        /// <summary>
        /// Both side handlers below write this one flag, so when the two sides use different level
        /// units it follows whichever side raised its event last.
        /// </summary>
        public bool IsGainMode { get { return _isGainMode; } set { this.SetProperty(ref _isGainMode, value); } }
        
        protected override void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.RightFI_FittingDataChanged(sender, e);

            // True only when the right side's level unit is Gain; any other unit, such as dB SPL,
            // sets it to false.
            IsGainMode = RightFI.ModelAndTargetParameters.LevelUnit == PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit.Gain;
        }

        protected override void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.LeftFI_FittingDataChanged(sender, e);

            IsGainMode = LeftFI.ModelAndTargetParameters.LevelUnit == PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit.Gain;
        }


        #endregion

        #region Position Adjustment ViewModels [Advanced]

        /// <summary>
        /// One entry per frequency range, in mapping order, or null while inactive or before an
        /// advanced level is chosen.
        /// </summary>
        private IEnumerable<FineTuningBinauralPositionAdjustmentViewModel> _AdvancedAdjustmentsContext;

        public IEnumerable<FineTuningBinauralPositionAdjustmentViewModel> AdvancedAdjustmentsContext
        {
            get { return _AdvancedAdjustmentsContext; }
            private set
            {
                // The field is updated even while inactive, so the stored value and the
                // notification can differ until the next refresh while active.
                _AdvancedAdjustmentsContext = value;

                // The fine tuning advanced screen gets recreated after being swapped out.
                // It is import a notification not be sent unless the view models are disposed first.
                if (IsActive)
                {
                    this.OnPropertyChanged("AdvancedAdjustmentsContext");
                }
            }
        }

        /// <summary>
        /// Disposes the previous contexts first, then builds one binaural context per frequency
        /// range of the active mapping side for the chosen level. Returns null while inactive, so
        /// no view models outlive the screen, and while no level is chosen.
        /// </summary>
        private IEnumerable<FineTuningBinauralPositionAdjustmentViewModel> RefreshAdjustmentContext(IEnumerable<FineTuningBinauralPositionAdjustmentViewModel> contextsToDispose, GetUpDownAdjustmentByIndex getUpDownAdjustment)
        {
            // Disposal happens before the early return, so old contexts are released even when the
            // result is null.
            AdjustmentBindingUtilities.AttemptDisposeAll(contextsToDispose);

            if (!IsActive || getUpDownAdjustment == null) { return null; }

            // The branch below fills these three values: a localized display name, the per-side
            // position getter and the key string stored on each context.
            string nameofadjustment;
            GetPositionAdjustmentByIndex positionAdjuster;
            string adjustmentName;
            // Delegates are matched by equality against the settings getters; any other getter
            // throws.
            if (getUpDownAdjustment == _adjustmentSettings.GetMaxOutputUpDownAdjustment)
            {
                nameofadjustment = UITranslator.GetString(ProFitStringKeys.iE_SSK1729814_MaxOutput);
                positionAdjuster = _adjustmentSettings.GetMaxOutputAdjustment;
                adjustmentName = MaxOutputAdjustmentName;
            }
            else if (getUpDownAdjustment == _adjustmentSettings.GetAllSoundsUpDownAdjustment)
            {
                nameofadjustment = UITranslator.GetString(ProFitStringKeys.iE_SSK1728108_AverageAll);
                positionAdjuster = _adjustmentSettings.GetAllSoundsAdjustment;
                adjustmentName = AllGainsAdjustmentName;
            }
            else if (getUpDownAdjustment == _adjustmentSettings.GetLoudSoundsUpDownAdjustment)
            {
                nameofadjustment = UITranslator.GetString(ProFitStringKeys.iE_SSK1725317_Loud);
                positionAdjuster = _adjustmentSettings.GetLoudSoundsAdjustment;
                adjustmentName = GainLoudAdjustmentName;
            }
            else if (getUpDownAdjustment == _adjustmentSettings.GetAverageSoundsUpDownAdjustment)
            {
                nameofadjustment = UITranslator.GetString(ProFitStringKeys.iE_SSK1725681_Moderate);
                positionAdjuster = _adjustmentSettings.GetAverageSoundsAdjustment;
                adjustmentName = GainModerateAdjustmentName;
            }
            else if (getUpDownAdjustment == _adjustmentSettings.GetSoftSoundsUpDownAdjustment)
            {
                nameofadjustment = UITranslator.GetString(ProFitStringKeys.iE_SSK1727429_Quiet);
                positionAdjuster = _adjustmentSettings.GetSoftSoundsAdjustment;
                adjustmentName = GainSoftAdjustmentName;
            }
            else if (getUpDownAdjustment == _adjustmentSettings.GetOpal2AllSoundsUpDownAdjustment)
            {
                nameofadjustment = UITranslator.GetString(ProFitStringKeys.iE_SSK1726556_OpalStandard);
                positionAdjuster = _adjustmentSettings.GetOpal2AllSoundsAdjustment;
                adjustmentName = Opal2All_AdjustmentName;
            }
            else
            {
                throw new Exception("Unable to get proper up down adjustment set for the fine tuning advanced screen");
            }

            // Only the active side's mapping supplies the ranges, and both the left and right
            // contexts use those same ranges and indices.
            var frequencyRanges = FrequencyRangeMappingPair[GetActiveFrequencyRangeMappingSide()].FrequencyRanges;

            ObservableCollection<FineTuningBinauralPositionAdjustmentViewModel> results = new ObservableCollection<FineTuningBinauralPositionAdjustmentViewModel>();

            foreach (FrequencyRange frequencyRange in frequencyRanges)
            {
                // Either side can be null here, because CreateAdjustmentViewModel returns null for
                // an inactive instrument.
                var lpAdjustmentContext = CreateAdjustmentViewModel(LeftFI, positionAdjuster, frequencyRange, nameofadjustment);
                var rpAdjustmentContext = CreateAdjustmentViewModel(RightFI, positionAdjuster, frequencyRange, nameofadjustment);

                // The binaural up/down context is limited to this single range index, so a step
                // changes only this range on both sides.
                var upDownContext = CreateBinauralAdjustmentViewModel(nameofadjustment, getUpDownAdjustment, new[] { frequencyRange.Index });

                // With three ranges, for example, this loop adds three contexts at positions 0, 1
                // and 2. That ordering is what the ElementAt lookups in the selection and hover
                // handlers rely on.
                var fineTuningContext = new FineTuningBinauralPositionAdjustmentViewModel(lpAdjustmentContext, rpAdjustmentContext, upDownContext, frequencyRange, adjustmentName, frequencyRange.Index) { FlipIncreaseDecreaseUndoText = true };
                // The side is copied when the context is built; contexts built earlier keep the
                // side that was current then.
                fineTuningContext.CurrentSide = CurrentSide;
                results.Add(fineTuningContext);
            }

            return results;
        }

        /// <summary>
        /// Returns null when the instrument is inactive. Otherwise it wraps the range's position
        /// adjustment, the current preset's environments adjustment and the adjustment's undo-text
        /// getter for one side.
        /// </summary>
        private PositionAdjustmentViewModel<int> CreateAdjustmentViewModel(IFittingInstrument fi, GetPositionAdjustmentByIndex adjustmentGetter, FrequencyRange range, string toolTipText)
        {
            if (IsInstrumentActive(fi))
            {
                // The environments adjustment is fetched here for every level passed in, not only
                // for max output.
                var maxOutputEnvironmentAdjustment = PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, fi.CurrentPresetIndex);
                var adjustment = adjustmentGetter(fi, range.Index);
                return new PositionAdjustmentViewModel<int>(fi.VirtualHearingAid, fi.Side.ToFittingSide(), adjustment, toolTipText,
                    maxOutputEnvironmentAdjustment, adjustment.GetUndoText);
            }
            return null;
        }

        #endregion

        #region Adjustment ViewModels [Both]

        /// <summary>
        /// Rebuilds only the four basic contexts from the current selection. Each call receives the
        /// existing instance, and its result replaces that instance through the private setters.
        /// </summary>
        protected override void RefreshFrequencyRangeDependentAdjustmentContexts()
        {
            var selectedFrequencyRangeIndices = GetSelectedFrequencyRangeIndices();

            GainForLoudSoundsAdjustment = RefreshAdjustmentViewModel(UITranslator.GetString(ProFitStringKeys.iE_SSK1725317_Loud), GainForLoudSoundsAdjustment, _adjustmentSettings.GetLoudSoundsUpDownAdjustment, selectedFrequencyRangeIndices);
            GainForSoftSoundsAdjustment = RefreshAdjustmentViewModel(UITranslator.GetString(ProFitStringKeys.iE_SSK1727429_Quiet), GainForSoftSoundsAdjustment, _adjustmentSettings.GetSoftSoundsUpDownAdjustment, selectedFrequencyRangeIndices);
            MaxOutputAdjustment = RefreshAdjustmentViewModel(UITranslator.GetString(ProFitStringKeys.iE_SSK1729814_MaxOutput), MaxOutputAdjustment, _adjustmentSettings.GetMaxOutputUpDownAdjustment, selectedFrequencyRangeIndices);
            GainForAllSoundsAdjustment = RefreshAdjustmentViewModel(UITranslator.GetString(ProFitStringKeys.iE_SSK1728108_AverageAll), GainForAllSoundsAdjustment, _adjustmentSettings.GetAllSoundsUpDownAdjustment, selectedFrequencyRangeIndices);
        }

        /// <summary>
        /// Lists five names and leaves out Opal2All. The panel transition refresh iterates this
        /// list to record the basic frequency selections for each name.
        /// </summary>
        public IEnumerable<string> GetAdjustmentNames()
        {
            yield return AllGainsAdjustmentName;
            yield return GainModerateAdjustmentName;
            yield return GainLoudAdjustmentName;
            yield return GainSoftAdjustmentName;
            yield return MaxOutputAdjustmentName;
        }

        /// <summary>
        /// Examples: "Opal2All" gives ["GainSoft", "GainAverage", "GainLoud"], and "MaxOutput"
        /// gives ["MaxOutput"]. Any other input, null included, comes back as a one-item list.
        /// </summary>
        public IEnumerable<string> TranslateAdjustmentPrefix(string adjPrefix)
        {
            if (adjPrefix == Opal2All_AdjustmentName)
            {
                return new List<string>()
                {
                    GainSoftAdjustmentName,
                    GainModerateAdjustmentName,
                    GainLoudAdjustmentName
                };
            }

            return new List<string>() { adjPrefix };
        }

        /// <summary>
        /// Prefix of the last single-range selection. ClearRegionSelections uses it to clear that
        /// level's regions, and LogDataTrackingEvent prefixes event names with it.
        /// </summary>
        private string _lastAdjustmentPrefix;
        /// <summary>
        /// Kept so that ClearVisualCuesMediatorForHover can empty the hover indices of the level
        /// that was last hovered.
        /// </summary>
        private string _lastHoverAdjustmentPrefix;

        /// <summary>
        /// The order matters: basic contexts first, then the advanced contexts, then the transition
        /// refresh, which deselects all frequencies and clears region selections based on the
        /// freshly built contexts.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            RefreshFrequencyRangeDependentAdjustmentContexts();
            // The contexts are rebuilt for the currently chosen advanced level; with no level
            // chosen the getter is null and none are built until one is picked.
            AdvancedAdjustmentsContext = RefreshAdjustmentContext(AdvancedAdjustmentsContext, _currentAdvancedAdjustmentGetter);

            RefreshFrequencySelectionsDuringFineTuningPanelTransitions();
        }

        protected override void OnSelectedFrequencyRangesChanged()
        {
            var indices = GetSelectedFrequencyRangeIndices();

            // Previewing runs only for exactly one selected range. Selecting none or several
            // ranges leaves the current advanced preview unchanged.
            if (indices.Count() == 1 && AdvancedAdjustmentsContext != null)
            {
                var index = indices.ElementAt(0);
                // The selected index is used as a position in AdvancedAdjustmentsContext, which
                // holds one entry per frequency range in mapping order (none until a level is
                // chosen). This requires the range indices to run from zero.
                var advAdj = AdvancedAdjustmentsContext.ElementAt(index);
                _lastAdjustmentPrefix = advAdj.AdjustmentPrefix;
                // Assigning the preview command through DoAdvancedPreviewCommand immediately
                // pushes the selection to the visual cues service through the property setter.
                DoAdvancedPreviewCommand(advAdj, CurrentSide, advAdj.AdjustmentPrefix);
            }
        }

        protected override void OnHoveredFrequencyRangesChanged()
        {
            // Only the first hovered index is used, again as a position in
            // AdvancedAdjustmentsContext. An empty hover, or having no contexts, clears the last
            // hovered level instead.
            if (PreviewedFrequencies != null && PreviewedFrequencies.Count > 0 && AdvancedAdjustmentsContext != null)
            {
                var advAdj = AdvancedAdjustmentsContext.ElementAt(PreviewedFrequencies[0]);
                _lastHoverAdjustmentPrefix = advAdj.AdjustmentPrefix;
                UpdateVisualCuesMediatorForHover(advAdj.AdjustmentPrefix);
            }
            else
            {
                // Until something has been hovered, the prefix passed here is null.
                ClearVisualCuesMediatorForHover(_lastHoverAdjustmentPrefix);
            }
        }

        /// <summary>
        /// The previewed command's adjustment is compared by reference with this basic context. On
        /// a match, its side, the selected frequencies and the increase/decrease flags are shown,
        /// and the selection is kept when the graph loses focus. Otherwise the indices are emptied
        /// and the selection is cleared on focus loss.
        /// </summary>
        private void UpdateVisualCuesMediator(UpDownBinauralAdjustmentViewModel adjustmentVM, string adjustment)
        {
            if (PreviewedAdjustmentCommand != null && PreviewedAdjustmentCommand.Adjustment == adjustmentVM)
            {
                VisualCuesServiceProvider?.SetSelectedAdjustmentIndices(adjustment, PreviewedAdjustmentCommand.Side, FittingSide.Undefined, SelectedFrequencies, PreviewedAdjustmentCommand.IncreaseIncluded, PreviewedAdjustmentCommand.DecreaseIncluded);
                VisualCuesServiceProvider?.ClearSelectionWhenGraphLosesFocus(adjustment, false);
            }
            else
            {
                VisualCuesServiceProvider?.SetSelectedAdjustmentIndices(adjustment, FittingSide.Undefined, new List<int>());
                VisualCuesServiceProvider?.ClearSelectionWhenGraphLosesFocus(adjustment, true);
            }
        }

        /// <summary>
        /// Marks the curves of the previewed advanced level. Its only caller is the
        /// AdvancedPreviewedAdjustmentCommand setter, and DoAdvancedPreviewCommand always assigns a
        /// non-null command, so the null check below never fires through that path.
        /// </summary>
        private void UpdateVisualCuesMediatorForAdvanced()
        {
            var activeInfo = AdvancedPreviewedAdjustmentCommand;
            if (activeInfo == null)
            {
                throw new Exception("In the Advanced view the previewedAdjustmentCommand can never be null. It is needed to rollback region adjustments via the VisualCuesMediator");
            }

            // A null Adjustment comes from ClearRegionSelections and means the level's regions
            // should be emptied rather than shown.
            if (activeInfo.Adjustment != null)
            {
                // For Opal2All the increase/decrease buttons are hidden on all three translated
                // curves. Every other level shows them on its single curve.
                bool showIncreaseDecreaseButtons = activeInfo.AdjustmentPrefix != Opal2All_AdjustmentName;

                foreach (var adjustment in TranslateAdjustmentPrefix(activeInfo.AdjustmentPrefix))
                {
                    VisualCuesServiceProvider?.SetSelectedAdjustmentIndices(adjustment, activeInfo.Side, FittingSide.Undefined, SelectedFrequencies, showIncreaseDecreaseButtons, showIncreaseDecreaseButtons);
                    VisualCuesServiceProvider?.ClearSelectionWhenGraphLosesFocus(adjustment, false);
                }
            }
            else
            {
                foreach (var adjustment in TranslateAdjustmentPrefix(activeInfo.AdjustmentPrefix))
                {
                    VisualCuesServiceProvider?.SetSelectedAdjustmentIndices(adjustment, FittingSide.Undefined, new List<int>());
                    VisualCuesServiceProvider?.ClearSelectionWhenGraphLosesFocus(adjustment, true);
                }
            }
        }

        private void UpdateVisualCuesMediatorForHover(string adjPrefix)
        {
            VisualCuesServiceProvider?.SetHoveredAdjustmentIndices(adjPrefix, CurrentSide, PreviewedFrequencies);
        }

        private void ClearVisualCuesMediatorForHover(string adjPrefix)
        {
            VisualCuesServiceProvider?.SetHoveredAdjustmentIndices(adjPrefix, CurrentSide, new List<int>());
        }
        
        /// <summary>
        /// Max output inclusion depends on this preference, read in MaxOutputDataFactory.IsActive,
        /// so every modeling curve is recomputed when it changes.
        /// </summary>
        private void UserPrefs_DisplayMaxOutputCurveChanged()
        {
            RefreshAllModeling();
        }

        protected override IEnumerable<IModelingDataFactory> ModelingDataFactories { get { return _modelingDataFactories; } }

        /// <summary>
        /// Order is fixed: 0 max output, 1 loud, 2 medium, 3 soft. OverrideModelingDataInclusion
        /// identifies factories by these positions.
        /// </summary>
        private readonly List<IModelingDataFactory> _modelingDataFactories = new List<IModelingDataFactory>();

        private void CreateModelingDataFactories()
        {
            _modelingDataFactories.Add(new MaxOutputDataFactory(_adjustmentSettings, GetModelInputSource));
            _modelingDataFactories.Add(new ModelingDataFactory(targetPrefs => targetPrefs.TargetLevelLoud, curves => curves.LoudSpectrum, _adjustmentSettings.GetLoudSoundsUpDownAdjustment, GetModelInputSource));
            // This medium entry is replaced in the constructor by one bound to the average-sounds
            // getter.
            _modelingDataFactories.Add(new ModelingDataFactory(targetPrefs => targetPrefs.TargetLevelMedium, curves => curves.MediumSpectrum, _adjustmentSettings.GetAllSoundsUpDownAdjustment, GetModelInputSource));
            _modelingDataFactories.Add(new ModelingDataFactory(targetPrefs => targetPrefs.TargetLevelSoft, curves => curves.SoftSpectrum, _adjustmentSettings.GetSoftSoundsUpDownAdjustment, GetModelInputSource));
        }

        /// <summary>
        /// A curve is drawn only for the level chosen in advanced mode. For example, choosing
        /// Opal2All includes only the medium factory, and with no level chosen none of the four is
        /// included. Factories outside this list fall back to their own IsActive.
        /// </summary>
        protected override bool OverrideModelingDataInclusion(IModelingDataFactory factory)
        {
            if (factory is MaxOutputDataFactory)
            {
                return _currentAdvancedAdjustmentGetter == _adjustmentSettings.GetMaxOutputUpDownAdjustment;
            }
            else if (factory == _modelingDataFactories[1])// Loud
            {
                return _currentAdvancedAdjustmentGetter == _adjustmentSettings.GetLoudSoundsUpDownAdjustment;
            }
            else if (factory == _modelingDataFactories[2]) // Medium
            {
                return _currentAdvancedAdjustmentGetter == _adjustmentSettings.GetAverageSoundsUpDownAdjustment 
                    || _currentAdvancedAdjustmentGetter == _adjustmentSettings.GetOpal2AllSoundsUpDownAdjustment;
            }
            else if (factory == _modelingDataFactories[3]) // Soft
            {
                return _currentAdvancedAdjustmentGetter == _adjustmentSettings.GetSoftSoundsUpDownAdjustment;
            }
            else
            {
                return factory.IsActive;
            }
        }

        #endregion

        #region Advanced Selections

        #region Advanced Preview Command

        /// <summary>
        /// An immutable record of the previewed advanced context, its side and its level key. A
        /// null Adjustment requests that the level's selection be cleared.
        /// </summary>
        public class AdvancedPreviewedAdjustmentCommandInfo
        {
            public AdvancedPreviewedAdjustmentCommandInfo(object adjustment, FittingSide side, string adjustmentPrefix)
            {
                Adjustment = adjustment;
                Side = side;
                AdjustmentPrefix = adjustmentPrefix;
            }
            public object Adjustment { get; private set; }
            public FittingSide Side { get; private set; }
            public string AdjustmentPrefix { get; private set; }
        }

        private AdvancedPreviewedAdjustmentCommandInfo _AdvancedPreviewedAdjustmentCommand;

        public AdvancedPreviewedAdjustmentCommandInfo AdvancedPreviewedAdjustmentCommand
        {
            get { return _AdvancedPreviewedAdjustmentCommand; }
            private set
            {
                _AdvancedPreviewedAdjustmentCommand = value;
                OnPropertyChanged("_AdvancedPreviewedAdjustmentCommand");
                // Every assignment, including repeats of the same level, pushes the advanced
                // selection to the visual cues service.
                UpdateVisualCuesMediatorForAdvanced();
            }
        }

        private void DoAdvancedPreviewCommand(object context, FittingSide side, string adjustmentPrefix)
        {
            // A null or empty prefix sets no command, so it also triggers no visual cues update.
            if (string.IsNullOrEmpty(adjustmentPrefix))
            {
                return;
            }
            AdvancedPreviewedAdjustmentCommand = new AdvancedPreviewedAdjustmentCommandInfo(context, side, adjustmentPrefix);
        }

        /// <summary>
        /// Each access builds a fresh dictionary from the current property values. It has four
        /// entries keyed by the basic up/down names, and they drive the basic visual cues updates.
        /// </summary>
        protected override Dictionary<string, ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel> UpDownContextDictionary =>
           new Dictionary<string, ProFit.Controls.General.WPF.UpDownBinauralAdjustmentViewModel>
            {
                { AllGainsAdjustmentName, GainForAllSoundsAdjustment },
                { GainLoudAdjustmentName, GainForLoudSoundsAdjustment },
                { GainSoftAdjustmentName, GainForSoftSoundsAdjustment },
                { MaxOutputAdjustmentName, MaxOutputAdjustment }
            };

        #endregion

        #region Adjustment ModelingViewModels [Advanced]

        #region VisibleModelingData

        /// <summary>
        /// Holds the five advanced level entries created in the constructor; the collection itself
        /// is not reassigned afterward.
        /// </summary>
        private ObservableCollection<ModelingDataViewModel> _visibleAdvancedModelingData;

        public ObservableCollection<ModelingDataViewModel> VisibleAdvancedModelingData
        {
            get { return _visibleAdvancedModelingData; }
        }

        private void EnforceSingletonAdvancedModelingSelectionRule(ModelingDataViewModel selectedValue)
        {
            EnforceSingletonAdvancedModelingSelectionRuleImpl(selectedValue);
        }

        /// <summary>
        /// The Opal2All entry has its own rule delegate, but the behaviour is the same as the other
        /// entries' rule.
        /// </summary>
        private void EnforceSingletonAdvancedModelingSelectionRule_Opal2All(ModelingDataViewModel selectedValue)
        {
            EnforceSingletonAdvancedModelingSelectionRuleImpl(selectedValue);
        }

        /// <summary>
        /// Enforces a single selection: every other entry is deselected. If the given entry is now
        /// selected and has a getter, that getter becomes the current level, and the contexts,
        /// selections, highlights and curves are rebuilt. Deselecting an entry leaves the current
        /// level unchanged.
        /// </summary>
        private void EnforceSingletonAdvancedModelingSelectionRuleImpl(ModelingDataViewModel selectedValue)
        {
            foreach (var modelingData in _visibleAdvancedModelingData)
            {
                if (selectedValue != modelingData)
                {
                    modelingData.IsSelected = false;
                }
            }

            if (selectedValue.IsSelected && selectedValue.AdjustmentGetter != null)
            {
                // This is stored before RefreshAllModeling so that OverrideModelingDataInclusion
                // sees the new level.
                _currentAdvancedAdjustmentGetter = selectedValue.AdjustmentGetter;
                AdvancedAdjustmentsContext = RefreshAdjustmentContext(AdvancedAdjustmentsContext, selectedValue.AdjustmentGetter);
                // Selections from the previous level are cleared, because context positions and
                // region keys belong to that level.
                DeselectAllFrequencies();
                ClearRegionSelections();
                VisualCuesServiceProvider?.SetFullyHighlightedCurves(GetCurveTypeFromAdjustmentGetter(selectedValue.AdjustmentGetter));
                RefreshAllModeling();
            }
        }

        #endregion

        /// <summary>
        /// Null until a level is chosen. Its value selects the advanced contexts, the modeling
        /// curves that are included and the highlighted curve types.
        /// </summary>
        private GetUpDownAdjustmentByIndex _currentAdvancedAdjustmentGetter;

        /// <summary>
        /// Marks the entry whose getter matches the level, leaving an already selected entry alone.
        /// A level outside the four handled cases throws on the first entry checked, and no
        /// CurveInputLevel maps to the Opal2All getter.
        /// </summary>
        public override void ForceSelectedAdvancedView(CurveInputLevel cil)
        {
            foreach (var modelingData in _visibleAdvancedModelingData)
            {
                if (modelingData.AdjustmentGetter == GetAdjustmentGetterFromCurveInputLevel(cil) && !modelingData.IsSelected)
                { 
                    modelingData.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Examples: Opal2All gives [Loud, Soft, Average], the all-sounds getter gives [Average],
        /// and a null or unmatched getter gives an empty list, so no curve is fully highlighted.
        /// </summary>
        private List<CurveInputLevel> GetCurveTypeFromAdjustmentGetter(GetUpDownAdjustmentByIndex adjustmentGetter)
        {
            List<CurveInputLevel> curveTypes = new List<CurveInputLevel> { };
            if (adjustmentGetter == _adjustmentSettings.GetLoudSoundsUpDownAdjustment
                || adjustmentGetter == _adjustmentSettings.GetOpal2AllSoundsUpDownAdjustment)
            {
                curveTypes.Add(CurveInputLevel.Loud);
            }
            if (adjustmentGetter == _adjustmentSettings.GetSoftSoundsUpDownAdjustment
                || adjustmentGetter == _adjustmentSettings.GetOpal2AllSoundsUpDownAdjustment)
            {
                curveTypes.Add(CurveInputLevel.Soft);
            }
            if (adjustmentGetter == _adjustmentSettings.GetAllSoundsUpDownAdjustment
                || adjustmentGetter == _adjustmentSettings.GetAverageSoundsUpDownAdjustment
                || adjustmentGetter == _adjustmentSettings.GetOpal2AllSoundsUpDownAdjustment)
            {
                curveTypes.Add(CurveInputLevel.Average);
            }
            if (adjustmentGetter == _adjustmentSettings.GetMaxOutputUpDownAdjustment)
            {
                curveTypes.Add(CurveInputLevel.MaxOutput);
            }
            return curveTypes;
        }

        /// <summary>
        /// The reverse lookup maps Average to the average-sounds getter, not the all-sounds one, so
        /// forcing Average selects the moderate entry.
        /// </summary>
        private GetUpDownAdjustmentByIndex GetAdjustmentGetterFromCurveInputLevel(CurveInputLevel cil)
        {
            switch (cil)
            {
                case CurveInputLevel.Loud:   
                    return _adjustmentSettings.GetLoudSoundsUpDownAdjustment;
                case CurveInputLevel.Soft:    
                    return _adjustmentSettings.GetSoftSoundsUpDownAdjustment;
                case CurveInputLevel.MaxOutput:    
                    return _adjustmentSettings.GetMaxOutputUpDownAdjustment;
                case CurveInputLevel.Average: 
                    return _adjustmentSettings.GetAverageSoundsUpDownAdjustment;
                default:
                    throw new Exception("Unable to get the adjustment getter string from the curve type");
            }
        }

        #endregion

        #region Adjustment ModelingViewModels [Basic]

        public PreviewedAdjustmentCommandInfo PreviewedAdjustmentCommand
        {
            get { return _PreviewedAdjustmentCommand; }
            // Assigning a command refreshes the visual cues for all four basic adjustments, not
            // just the one being previewed.
            private set
            {
                _PreviewedAdjustmentCommand = value;
                OnPropertyChanged("PreviewedAdjustmentCommand");
                UpdateAllVisualCuesMediators();
            }
        }

        /// <summary>
        /// An immutable description of a basic preview: the context, which directions are included
        /// and the side.
        /// </summary>
        public class PreviewedAdjustmentCommandInfo
        {
            public PreviewedAdjustmentCommandInfo(object adjustment, bool increaseIncluded, bool decreaseIncluded, FittingSide side)
            {
                Adjustment = adjustment;
                IncreaseIncluded = increaseIncluded;
                DecreaseIncluded = decreaseIncluded;
                Side = side;
            }

            public object Adjustment { get; private set; }
            public bool IncreaseIncluded { get; private set; }
            public bool DecreaseIncluded { get; private set; }
            public FittingSide Side { get; private set; }
        }

        private PreviewedAdjustmentCommandInfo _PreviewedAdjustmentCommand;

        /// <summary>
        /// Each key is looked up against a newly built dictionary, and the values are the current
        /// basic context properties.
        /// </summary>
        protected void UpdateAllVisualCuesMediators()
        {
            foreach (string adjPrefix in UpDownContextDictionary.Keys)
            {
                UpdateVisualCuesMediator(UpDownContextDictionary[adjPrefix], adjPrefix);
            }
        }

        #endregion

        /// <summary>
        /// Passed with every fine-tuning slider tracking event.
        /// </summary>
        protected bool IsStreaming { get; }

        /// <summary>
        /// The order is required: the settings are stored before the factories are created, and the
        /// modeling entries exist before the current getter is read from them.
        /// </summary>
        protected FineTuningViewModel(IVisualCuesMediatorService visualCuesMediatorService, IFittingViewModelContext context, FineTuningAdjustmentSettings adjustmentSettings, bool isStreaming) : base(visualCuesMediatorService, context, adjustmentSettings)
        {
            _adjustmentSettings = adjustmentSettings;

            CreateModelingDataFactories();
            // Modify the factories to match the target options for Fine Tuning
            _modelingDataFactories.RemoveAt(2); // Remove Mid
            // Index 2 is swapped so that the medium curve follows the average-sounds getter, and a
            // null curve set yields a null spectrum here instead of a null-reference error.
            _modelingDataFactories.Insert(2, new ModelingDataFactory(targetPrefs => targetPrefs.TargetLevelMedium, curves => curves?.MediumSpectrum, _adjustmentSettings.GetAverageSoundsUpDownAdjustment, GetModelInputSource));

            // These colours are shared by the legend dots: grayFrequency for loud, greenFrequency
            // for moderate, blueFrequency for soft and graySelection for max output.
            var graySelection = Color.FromRgb(39, 39, 39);
            var grayFrequency = Color.FromRgb(87, 87, 87);
            var greenFrequency = Color.FromRgb(132, 191, 68);
            var blueFrequency = Color.FromRgb(55, 109, 181);

            // A horizontal gradient across the dot's width. It uses hard stops: gray from 0 to 30
            // percent, a transparent gap, green from 35 to 65 percent, another gap, then blue from
            // 70 percent to the end. This mirrors the three levels that Opal2All covers.
            var orColorsBrush = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(1, 0) };
            orColorsBrush.GradientStops = new GradientStopCollection
            {
                new GradientStop(grayFrequency, 0.0),
                new GradientStop(grayFrequency, 0.30),
                new GradientStop(Colors.Transparent, 0.30),
                new GradientStop(Colors.Transparent, 0.35),
                new GradientStop(greenFrequency, 0.35),
                new GradientStop(greenFrequency, 0.65),
                new GradientStop(Colors.Transparent, 0.65),
                new GradientStop(Colors.Transparent, 0.7),
                new GradientStop(blueFrequency, 0.7)
            };

            // The Opal2All entry uses its own selection rule and shows dots in its tooltip. The
            // max output entry draws a stroke.
            _visibleAdvancedModelingData = new ObservableCollection<ModelingDataViewModel> { new ModelingDataViewModel(_adjustmentSettings.GetOpal2AllSoundsUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.iE_SSK1723296_DefaultOpal2Setting), UITranslator.GetString(ProFitStringKeys.iE_SSK1726448_Opal2Default), visible: true, dotFill: orColorsBrush, isSelected: false, isMpoType: false, selectionRule: EnforceSingletonAdvancedModelingSelectionRule_Opal2All,toolTipShowDots:true),
                                                                                           new ModelingDataViewModel(_adjustmentSettings.GetLoudSoundsUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.iE_SSK1728252_AverageLoud), UITranslator.GetString(ProFitStringKeys.iE_SSK1729235_SelectLoud), false, grayFrequency, true,false,EnforceSingletonAdvancedModelingSelectionRule),
                                                                                           new ModelingDataViewModel(_adjustmentSettings.GetAverageSoundsUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.iE_SSK1724879_AverageModerate), UITranslator.GetString(ProFitStringKeys.iE_SSK1728250_AverageModerate), false, greenFrequency, true,false,EnforceSingletonAdvancedModelingSelectionRule),
                                                                                           new ModelingDataViewModel(_adjustmentSettings.GetSoftSoundsUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.iE_SSK1727065_AverageSoft), UITranslator.GetString(ProFitStringKeys.iE_SSK1729077_SelectSoft), false, blueFrequency, true,false,EnforceSingletonAdvancedModelingSelectionRule),
                                                                                           new ModelingDataViewModel(_adjustmentSettings.GetMaxOutputUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.iE_SSK1726034_AverageMaxOp), UITranslator.GetString(ProFitStringKeys.iE_SSK1726283_SelectMaximumOutput), false, graySelection, false, true, EnforceSingletonAdvancedModelingSelectionRule,drawStroke:true) { } };
            // Picks up whatever entry is selected at construction, or null when none is.
            _currentAdvancedAdjustmentGetter = GetSelectedAdvancedAdjustmentGetter();

            // Without the grid, expanding or collapsing the advanced panel does not trigger the
            // selection refresh below.
            if(FrequencyRangeSelectionGridViewModel != null)
            {
                FrequencyRangeSelectionGridViewModel.PropertyChanged += FrequencySelectionGridContext_PropertyChanged;
            }

            RefreshModelingLabels();

            IsStreaming = isStreaming;
        }

        /// <summary>
        /// Returns the first selected entry that has a getter, or null.
        /// </summary>
        private GetUpDownAdjustmentByIndex GetSelectedAdvancedAdjustmentGetter()
        {
            foreach (ModelingDataViewModel modeling in _visibleAdvancedModelingData)
            {
                if (modeling.IsSelected && modeling.AdjustmentGetter != null)
                {
                    return modeling.AdjustmentGetter;
                }
            }

            return null;
        }

        /// <summary>
        /// Only changes to IsAdvancedViewExpanded trigger a refresh; other grid property changes
        /// are ignored.
        /// </summary>
        private void FrequencySelectionGridContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(FrequencyRangeSelectionGridViewModel.IsAdvancedViewExpanded))
            {
                RefreshFrequencySelectionsDuringFineTuningPanelTransitions();
            }
        }

        /// <summary>
        /// Frequency Range Selections are lost when the fourth column is expanded or collapsed. This method recreate thems
        /// </summary>
        protected void RefreshFrequencySelectionsDuringFineTuningPanelTransitions()
        {
            bool rangeSelectionCanChange = false;
            //Log all the adjustments before deselecting them all.

            foreach (var adjustmentName in GetAdjustmentNames())
            {
                // Every selected range on either side is added under each of the five names. For
                // example, two selected ranges produce ten Add calls.
                foreach (var frequencyRangeMapping in FrequencyRangeMappingPair)
                {
                    foreach (var freq in frequencyRangeMapping.FrequencyRanges)
                    {
                        if (freq.IsSelected)
                        {
                            VisualCuesServiceProvider?.FrequenciesSelectedInBasic(adjustmentName).Add(freq);
                        }
                    }
                }
            }
            // Deselection comes after recording, so the record captures the selections before they
            // are lost.
            DeselectAllFrequencies();
            VisualCuesServiceProvider?.SetFullyHighlightedCurves(GetCurveTypeFromAdjustmentGetter(_currentAdvancedAdjustmentGetter));

            foreach (var frequencyRangeMapping in FrequencyRangeMappingPair)
            {
                // Both sides' all-ranges item is marked unavailable after each transition.
                frequencyRangeMapping.AllFrequencyRanges.IsAvailable = false;
            }

            ClearRegionSelections();
            RefreshVCMHighlightRanges();
            // Runs after the region selections are cleared, so the basic visual cues reflect the
            // emptied state.
            UpdateAllVisualCuesMediators();

            if (rangeSelectionCanChange)
            {
                RefreshFrequencyRangeDependentAdjustmentContexts();
            }
        }

        /// <summary>
        /// Passing an empty array to each mapping clears its selection.
        /// </summary>
        private void DeselectAllFrequencies()
        {
            foreach (var frequencyRangeMapping in FrequencyRangeMappingPair)
            {
                frequencyRangeMapping.SelectFrequencyRanges(new FrequencyRange[0]);
            }
        }

        /// <summary>
        /// Sends a preview with a null context for the last selected level, which empties that
        /// level's indices in the advanced visual cues update. Nothing happens before any single
        /// range has been selected.
        /// </summary>
        private void ClearRegionSelections()
        {
            if (!string.IsNullOrEmpty(_lastAdjustmentPrefix))
            {
                DoAdvancedPreviewCommand(null, default(FittingSide), _lastAdjustmentPrefix);
            }
        }

        /// <summary>
        /// Subscribes to the shared static preference event while active, and refreshes the
        /// navigation bindings before the base activation runs.
        /// </summary>
        protected override void SetActive()
        {
            UserPrefs.DisplayMaxOutputCurveChanged += UserPrefs_DisplayMaxOutputCurveChanged;

            FireIntegratedNavigationPropertyChangedEvents();

            base.SetActive();
        }

        /// <summary>
        /// Unsubscribes after the base deactivation, which releases the static event's reference to
        /// this instance.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();

            UserPrefs.DisplayMaxOutputCurveChanged -= UserPrefs_DisplayMaxOutputCurveChanged;
        }

        #endregion

        #region Localization

        /// <summary>
        /// Static and shared by every ModelingDataFactory through IsActive and TextAndToolTip.
        /// </summary>
        private static TargetTabUserPreferencesFacade TargetPrefs = new TargetTabUserPreferencesFacade();

        /// <summary>
        /// An object that abstracts away how to determine the user preference for each kind of response spectrum.
        /// </summary>
        private class ModelingDataFactory : IModelingDataFactory
        {
            private readonly Func<TargetAccessUserPreferencesFacade, int> _GetLevelPreference;
            private readonly Func<IResponseSpectrums, Spectrum> _getModelSpectrum;
            private readonly GetUpDownAdjustmentByIndex _getAssociatedAdjustment;
            private readonly Func<MecoModelInputSource> _getModelInputSource;

            public ModelingDataFactory(
                Func<TargetAccessUserPreferencesFacade, int> getLevelPreference,
                Func<IResponseSpectrums, Spectrum> getModelSpectrum,
                GetUpDownAdjustmentByIndex getAssociatedAdjustment,
                Func<MecoModelInputSource> getModelInputSource)
            {
                _GetLevelPreference = getLevelPreference;
                _getModelSpectrum = getModelSpectrum;
                _getAssociatedAdjustment = getAssociatedAdjustment;
                _getModelInputSource = getModelInputSource;
            }

            /// <summary>
            /// Active only when the target level preference is greater than zero; a preference of 0
            /// disables the curve.
            /// </summary>
            public bool IsActive
            {
                get { return _GetLevelPreference(TargetPrefs) > 0; }
            }

            public FrequencyRangeSelectionGridViewModel.TextAndToolTip TextAndToolTip
            {
                get
                {
                    return new FrequencyRangeSelectionGridViewModel.TextAndToolTip
                    {
                        Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} dB", _GetLevelPreference(TargetPrefs)),
                        ToolTip = null // never see
                    };
                }
            }

            public ModelingData CreateModelingData(IFittingInstrument fi, FrequencyRange range)
            {
                IResponseSpectrums levelSp;

                // Gain units read gain spectra and dB SPL units read output spectra; any other
                // unit throws.
                switch (fi.ModelAndTargetParameters.LevelUnit)
                {
                    case LevelUnit.Gain:
                        levelSp = fi.GetModelCurves<ModelGainSpectrums>(_getModelInputSource(), false);
                        break;
                    case LevelUnit.dBSPL:
                        levelSp = fi.GetModelCurves<ModelOutputSpectrums>(_getModelInputSource(), false);
                        break;
                    default:
                        throw new Exception("Unknown ViewMode");
                }

                var adjustment = _getAssociatedAdjustment(fi, range.Index).Adjustment;

                // The point counts as full when the adjustment sits at its last enabled position.
                // With LINQ's Last, an empty set of enabled positions throws.
                bool isfull = adjustment.Position.Equals(adjustment.GetEnabledPositions().Last());

                // The level is the model spectrum interpolated at the range's centre frequency.
                var modelLevel = _getModelSpectrum(levelSp).InterpolateForFrequency(range.Center).Level;
                var isPresetActive = PresetUtils.IsPresetEnabled(fi.VirtualHearingAid, fi.CurrentPresetIndex);
                return new ModelingData(modelLevel, isfull, "##0", isPresetActive, false);
            }
        }

        private class MaxOutputDataFactory : IModelingDataFactory
        {
            private readonly FineTuningAdjustmentSettings _adjustmentSettings;
            private readonly Func<MecoModelInputSource> _getModelInputSource;

            public MaxOutputDataFactory(FineTuningAdjustmentSettings adjustmentSettings, Func<MecoModelInputSource> getModelInputSource)
            {
                _adjustmentSettings = adjustmentSettings;
                _getModelInputSource = getModelInputSource;
            }

            public bool IsActive
            {
                // Reads the max output display preference from the shared static facade.
                get { return ((GeneralAccessUserPreferencesFacade)UserPrefs).DisplayMaxOutputCurve; }
            }

            public FrequencyRangeSelectionGridViewModel.TextAndToolTip TextAndToolTip
            {
                get
                {
                    return new FrequencyRangeSelectionGridViewModel.TextAndToolTip
                    {
                        Text = UITranslator.GetString(ProFitStringKeys.iE_SSK1727172_TotalMaxOutput),
                        ToolTip = null // never see
                    };

                }
            }

            public ModelingData CreateModelingData(IFittingInstrument fi, FrequencyRange range)
            {
                var adjustment = _adjustmentSettings.GetMaxOutputUpDownAdjustment(fi, range.Index).Adjustment;

                bool isfull = adjustment.Position.Equals(adjustment.GetEnabledPositions().Last());

                // Always uses output spectra, whatever the level unit, and the cast requires the
                // curves to be MainstayModelSpectrums; any other type throws InvalidCastException.
                var modelLevel = ((MainstayModelSpectrums)fi.GetModelCurves<ModelOutputSpectrums>(_getModelInputSource(), false)).MaxSpectrum.InterpolateForFrequency(range.Center).Level;
                var isPresetActive = PresetUtils.IsPresetEnabled(fi.VirtualHearingAid, fi.CurrentPresetIndex);
                return new ModelingData(modelLevel, isfull, "##0", isPresetActive, false);
            }
        }

        #endregion

        #region Navigation
        protected abstract MecoModelInputSource GetModelInputSource();

        public DelegateCommand LeftModeButtonCommand
        {
            // Created once on first access through the subclass factory and cached in the field
            // below.
            get { return _leftModeButtonCommand ?? (_leftModeButtonCommand = CreateLeftModeButtonCommand()); }
        }

        protected abstract DelegateCommand CreateLeftModeButtonCommand();

        public string LeftModeButtonLabel
        {
            get { return UITranslator.GetString(ProFitStringKeys.iE_SSK1723240_Audiogram); }
        }

        /// <summary>
        /// Fixed values: this screen always shows the right-hand (fine tuning) mode as selected and
        /// the left-hand one as not selected.
        /// </summary>
        public bool LeftModeButtonSelected
        {
            get { return false; }
        }

        public DelegateCommand RightModeButtonCommand
        {
            get { return _rightModeButtonCommand ?? (_rightModeButtonCommand = CreateRightModeButtonCommand()); }
        }

        protected abstract DelegateCommand CreateRightModeButtonCommand();

        public string RightModeButtonLabel
        {
            get { return UITranslator.GetString(ProFitStringKeys.iE_SSK1728543_FineTuning); }
        }

        public bool RightModeButtonSelected
        {
            get { return true; }
        }

        public DelegateCommand NavToQuickFitCommand
        {
            get { return _navToQuickFitCommand ?? (_navToQuickFitCommand = CreateNavigateToQuickFitCommand()); }
        }

        protected abstract DelegateCommand CreateNavigateToQuickFitCommand();

        /// <summary>
        /// Constant values for bindings, re-announced by
        /// FireIntegratedNavigationPropertyChangedEvents so that bound controls read them again.
        /// </summary>
        public bool AlwaysFalse { get { return false; } }
        public bool AlwaysTrue { get { return true; } }

        public DelegateCommand NullCommand
        {
            get
            {
                // Executing this command only re-raises the navigation property changes.
                return _nullCommand ?? (_nullCommand = new DelegateCommand((obj) =>
                {
                    FireIntegratedNavigationPropertyChangedEvents();
                }));
            }
        }
        protected void FireIntegratedNavigationPropertyChangedEvents()
        {
            RaisePropertyChanged("AlwaysFalse");
            RaisePropertyChanged("AlwaysTrue");
            RaisePropertyChanged("RightModeButtonSelected");
            RaisePropertyChanged("LeftModeButtonSelected");
        }
        #endregion

        #region Data Tracking

        /// <summary>
        /// Event names join the last selected prefix and the event. For example, "GainLoud" and
        /// "Increase" give "GainLoud_Increase", and a null prefix gives "_Increase".
        /// </summary>
        internal void LogDataTrackingEvent(string dataTrackingEvent)
        {
            DataTracking.TrackData.TrackFineTuningSliderInteraction(_lastAdjustmentPrefix + "_" + dataTrackingEvent, IsStreaming);
        }

        /// <summary>
        /// Always true here; subclasses may override it.
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                return true;
            }
        }
        private DelegateCommand _leftModeButtonCommand;
        private DelegateCommand _rightModeButtonCommand;
        private DelegateCommand _navToQuickFitCommand;
        private DelegateCommand _nullCommand; 

        #endregion

    }
}
