using System;
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Utils;
using System.Collections.Generic;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// View model for one side's audiogram overlay. It decides when the threshold curve and the UCL
    /// markers are drawn on the response graph.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AudiogramCurveViewModel : BinauralFittingViewModel, IAudiogramCurvesVisibilityUpdatesClient
    {
        private IVisibilityManager _visibilityManager;

        //we may have multiple data sources so UCLCurve will be determined in the property directly
        private SortedList<int, double> _uclCurve = null;

        private SortedList<int, double> _uclPredictedCurve = null;

        private bool _forceUCLMarkersVisible = false;
        private bool _forceHideAudiogramElements = false;

        private bool _areThresholdsVisiblePerUserPreferences = false;
        private bool _areThresholdsVisiblePerCurveVisibilityManager = false;

        // no data is stored in the preferences, we use it to access the preferences
        public GeneralTabUserPreferencesFacade GeneralTabUserPrefs = new GeneralTabUserPreferencesFacade();

        [ImportingConstructor]
        public AudiogramCurveViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
        }

        [Import]
        public FittingSide Side { get; set; }

        [Import]
        public IVisibilityManagerFactory VisibilityManagerFactory { get; set; }

        [Import]
        public IIsAudiogramInSituProvider IsAudiogramInSituProvider { get; set; }

        [Import]
        public IRealTimeProvider RealTimeProvider { get; set; }

        [Import]
        public IFittingFeatureSupportService FittingFeatureSupportService { get; set; }

        private IFittingInstrument FittingInstrument => Instruments[Side];

        #region Presenting logic

        protected override void SetActive()
        {
            base.SetActive();

            // The visibility manager is created on each activation and disposed in SetInactive, so
            // it must exist before RefreshCurves and any visibility callbacks run.
            _visibilityManager = VisibilityManagerFactory.CreateAudiogramCurveVisibilityManager(this, Side);
            RefreshCurves();

            // Every subscription made here has a matching unsubscription in SetInactive. Add or
            // remove them in pairs, or a NonShared instance will keep receiving events after
            // deactivation.
            FittingInstrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().FittingFormula.PositionChanged += FittingFormula_PositionChanged;
            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            GeneralTabUserPrefs.DisplayThresholdsOnSplGraphChanged += OnUpdate_GeneralTabUserPrefs_DisplayThresholdsOnSplGraph;
            FittingFeatureSupportService.SupportedFittingFeaturesChanged += OnFittingFeatureSupportChanged;

            // This pulls the current preference once, so the threshold flag is right before the
            // first change event arrives.
            OnUpdate_GeneralTabUserPrefs_DisplayThresholdsOnSplGraph();
        }

        protected override void SetInactive()
        {
            // This assumes SetActive ran first; if it did not, _visibilityManager is null here and
            // this line throws.
            _visibilityManager.Dispose();
            _visibilityManager = null;

            FittingInstrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().FittingFormula.PositionChanged -= FittingFormula_PositionChanged;
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            GeneralTabUserPrefs.DisplayThresholdsOnSplGraphChanged -= OnUpdate_GeneralTabUserPrefs_DisplayThresholdsOnSplGraph;
            FittingFeatureSupportService.SupportedFittingFeaturesChanged -= OnFittingFeatureSupportChanged;

            base.SetInactive();
        }

        private void OnUpdate_GeneralTabUserPrefs_DisplayThresholdsOnSplGraph()
        {
            SetThresholdVisibilityPerUserPreferences(GeneralTabUserPrefs.DisplayThresholdsOnSplGraph);
        }

        private void FittingFormula_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName> e)
        {
            // We need to explicitly fire these two events as the IsThresholdCurveVisible and AreUCLMarkersVisible bindings are updated when
            // the fitting formula position changes - however we use OneTime bindings for the curves so they wont update - so we update them here explicitly
            // It is this way to avoid the unnecessary interactions with the VF during the fitting creation time.
            OnPropertyChanged(nameof(IsThresholdCurveVisible));
            OnPropertyChanged(nameof(AreUCLMarkersVisible));
        }

        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only target changes alter the curves. Other fitting data changes leave the curves
            // and visibility flags as they are.
            if (e.TargetsChanged)
            {
                RefreshCurves();
                OnPropertyChanged(nameof(IsThresholdCurveVisible));

                // We need to send this event as the AreUCLMarkersVisible binding will not be updated when the UCLMarkers change
                // This is because we are using one time binding updates. It is this way to avoid interactions with the VF during Fitting creation
                OnPropertyChanged(nameof(AreUCLMarkersVisible));
            }
        }

        private void OnFittingFeatureSupportChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsThresholdCurveVisible));
        }
        #endregion

        #region Processed Audiogram
        /// <summary>
        /// Rebuilds all curves from the instrument's target. With no target the curves are cleared,
        /// so the visibility getters return false.
        /// </summary>
        public void RefreshCurves()
        {
            var target = FittingInstrument.Target;
            if (target == null)
            {
                ClearCurves();
                return;
            }

            ThresholdCurve = CommonFittingDataFunctions.GetAirThresholdSpectrumForDisplay(FittingInstrument).ToSortedList();
            UCLCurve = AudiogramManager.Instance.TranslateAudiogramCurveForFittingDisplay(AudiogramManager.AudiogramCurveType.UCL, FittingInstrument).ToSortedList();
            // An empty measured UCL list is stored as null. UCLCurve can then fall back to the
            // predicted curve, and AreUCLMarkersVisible treats "no data" the same as null.
            if (UCLCurve?.Any() != true)
            {
                UCLCurve = null;
            }

            // The predicted UCL is kept apart from the measured one. It is shown only when there
            // is no measured curve and ForceUCLMarkersVisible is set.
            _uclPredictedCurve = AudiogramManager.Instance.TranslateAudiogramCurveForFittingDisplay(AudiogramManager.AudiogramCurveType.UCLPredicted, FittingInstrument).ToSortedList();
            if (_uclPredictedCurve?.Any() != true)
            {
                _uclPredictedCurve = null;
            }
            // The curve is marked as predicted when the audiogram has no measured UCL points,
            // whether the value is null or an empty list.
            IsUCLCurvePredicted = FittingInstrument.Audiogram.UncomfortableLevel == null || !FittingInstrument.Audiogram.UncomfortableLevel.Any();

            IsDsliov5 = target.FittingFormulaName == FittingFormulaName.Dslio5Rule;

            IsAudiogramInSitu = IsAudiogramInSituProvider.IsAudiogramInSitu(Side);

            // Passing null raises change notification for every property, because most of the
            // display state has just been recomputed.
            OnPropertyChanged(null);
        }

        private void ClearCurves()
        {
            IsAudiogramInSitu = false;
            ThresholdCurve = null;
            UCLCurve = null;
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Is the display of this audiogram in situ
        /// </summary>
        public bool IsAudiogramInSitu { get; set; }

        /// <summary>
        /// Threshold curve that represents the model and target from the FittingInstrument
        /// </summary>
        public SortedList<int, double> ThresholdCurve { get; set; }

        /// <summary>
        /// UCL curve that represents the model and target from the FittingInstrument
        /// </summary>
        public SortedList<int, double> UCLCurve
        {
            // A measured curve always takes precedence. The predicted curve is returned only as a
            // fallback while markers are forced visible.
            get => _uclCurve ?? (ForceUCLMarkersVisible ? _uclPredictedCurve : null);
            private set
            {
                if (SetProperty(ref _uclCurve, value))
                {
                    // Marker visibility depends on UCLCurve being non-null, so it is notified
                    // together with the curve.
                    OnPropertyChanged(nameof(AreUCLMarkersVisible));
                }
            }
        }

        public bool IsUCLCurvePredicted { get; private set; }

        public bool IsDsliov5 { get; private set; }

        public bool ForceUCLMarkersVisible
        {
            get => _forceUCLMarkersVisible;
            set
            {
                if (SetProperty(ref _forceUCLMarkersVisible, value))
                {
                    // Forcing changes both the UCLCurve fallback and the final step of both
                    // visibility rules, so all three are notified.
                    OnPropertyChanged(nameof(UCLCurve));
                    OnPropertyChanged(nameof(AreUCLMarkersVisible));
                    OnPropertyChanged(nameof(IsThresholdCurveVisible));
                }
            }
        }

        public bool ForceHideAudiogramElements
        {
            get => _forceHideAudiogramElements;
            set
            {
                if (SetProperty(ref _forceHideAudiogramElements, value))
                {
                    OnPropertyChanged(nameof(AreUCLMarkersVisible));
                    OnPropertyChanged(nameof(IsThresholdCurveVisible));
                }
            }
        }

        /// <summary>
        /// Rules in priority order: no curve, force-hide, CROS_PFIT, and SL level unit each hide
        /// the markers. After that, the real-time view defers to the visibility manager. Otherwise
        /// DSL v5 always shows them, and the user preference decides for everything else. The force
        /// flag can override only the last two cases.
        /// </summary>
        public bool AreUCLMarkersVisible
        {
            get
            {
                var uclCurve = UCLCurve;
                if (uclCurve == null || ForceHideAudiogramElements)
                {
                    return false;
                }

                if (FittingInstrument.CrosDeviceType == CrosDeviceType.Transmitter)
                {
                    return false;
                }

                // Allow the VF to check the Target parameters for the thresholds graph to find the Target.  In this case, SL:
                // the target for these hearing aids will have SL unit target. The SPL is never calculated for audiogram.
                if(FittingInstrument.ModelAndTargetParameters.LevelUnit == LevelUnit.SL)
                {
                    return false;
                }

                if (RealTimeProvider.Mediator_IsRealTimeViewPresented)
                {
                    // The real-time view is checked before the DSL v5 case, so in real-time view
                    // DSL v5 gets no automatic display.
                    return _areThresholdsVisiblePerCurveVisibilityManager || ForceUCLMarkersVisible;
                }

                if (IsDsliov5)
                {
                    return true;
                }

                return _areThresholdsVisiblePerUserPreferences || ForceUCLMarkersVisible;
            }
        }

        /// <summary>
        /// Follows the same order as AreUCLMarkersVisible, with one extra step: the threshold is
        /// hidden when the active view does not support the unprocessed audiogram feature.
        /// </summary>
        public bool IsThresholdCurveVisible
        {
            get
            {
                var thresholdCurve = ThresholdCurve;
                if (thresholdCurve == null || ForceHideAudiogramElements)
                {
                    return false;
                }

                if (FittingInstrument.CrosDeviceType == CrosDeviceType.Transmitter)
                {
                    return false;
                }

                if (!FittingFeatureSupportService.IsSupportedByActiveView(ProFit.Application.MVC.FittingFeatures.UnprocessedAudiogram))
                {
                    return false;
                }

                // Allow the VF to check the Target parameters for the thresholds graph to find the Target.  In this case, SL:
                // the target for these hearing aids will have SL unit target. The SPL is never calculated for audiogram.
                if(FittingInstrument.ModelAndTargetParameters.LevelUnit == LevelUnit.SL)
                {
                    return false;
                }

                if (RealTimeProvider.Mediator_IsRealTimeViewPresented)
                {
                    // This uses the same manager flag as the UCL markers, so the visibility
                    // manager controls both overlays together.
                    return _areThresholdsVisiblePerCurveVisibilityManager || ForceUCLMarkersVisible;
                }

                if (IsDsliov5)
                {
                    return true;
                }

                return _areThresholdsVisiblePerUserPreferences || ForceUCLMarkersVisible;
            }
        }

        #endregion

        #region IAudiogramCurvesVisibilityUpdatesClient

        /// <summary>
        /// This stores the preference flag only. The getters read it only outside the real-time
        /// view, and only for formulas other than DSL v5.
        /// </summary>
        private void SetThresholdVisibilityPerUserPreferences(bool visible)
        {
            _areThresholdsVisiblePerUserPreferences = visible;

            // We need to explicitly fire these two events as the IsThresholdCurveVisible and AreUCLMarkersVisible bindings are updated when
            // the user preferences to change - however we use OneTime bindings for the curves so they wont update - so we update them here explicitly
            // It is this way to avoid the unnecessary interactions with the VF during the fitting creation time.
            OnPropertyChanged(nameof(IsThresholdCurveVisible));
            OnPropertyChanged(nameof(AreUCLMarkersVisible));
        }

        /// <summary>
        /// Callback from the visibility manager. It is used only while the real-time view is
        /// presented.
        /// </summary>
        public void SetThresholdCurveVisible(bool value)
        {
            _areThresholdsVisiblePerCurveVisibilityManager = value;

            // We need to explicitly fire these two events as the IsThresholdCurveVisible and AreUCLMarkersVisible bindings are updated when
            // the threshold curve visible changes  - however we use OneTime bindings for the curves so they wont update - so we update them here explicitly
            // It is this way to avoid the unnecessary interactions with the VF during the fitting creation time.
            OnPropertyChanged(nameof(IsThresholdCurveVisible));
            OnPropertyChanged(nameof(AreUCLMarkersVisible));
        }

        #endregion
    }
}
