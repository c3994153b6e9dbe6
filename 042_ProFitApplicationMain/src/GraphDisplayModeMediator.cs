/*
 * Keeps the graph display settings in line with what the current fitting view supports. These
 * settings are gain versus output graph, coupler, input stimulus, multi-curve, input-stimulus
 * overlay, device gain and indicator buttons. Requested values are stored as defaults, and each
 * refresh clamps them against the view's feature set. The clamped level unit, coupler and stimulus
 * are written into the fitting data manager inside a binaural event transaction, and change events
 * fire only for values that actually moved. Refreshes are triggered by SetDefaultDisplayMode, by
 * real-time status changes that include calibration, and by either instrument switching to real
 * ear response; Dispose removes the constructor's subscriptions.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Linq;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main
{
    public class GraphDisplayModeMediator : IDisposable, IShowingGain, ICouplerChanged, IInputStimulusChanged, IShowingMulticurve, IShowingInputStimulus, IShowingDeviceGain, IShowingGraphIndicatorButtons, System.ComponentModel.INotifyPropertyChanged
    {
        #region variables & constructor/dispose
        /// <summary>
        /// Every FittingDataManager access goes through this controller's Model, so the manager is
        /// looked up anew on each use rather than cached.
        /// </summary>
        private readonly ProFitFittingController _fittingController;
        /// <summary>
        /// The _default fields hold what was last requested, not what is shown. They survive a view
        /// that cannot show them, so a later view that supports them gets them back on the next
        /// refresh.
        /// </summary>
        private GraphDisplayType _defaultGraphDisplayType;
        private CouplerMode _defaultCoupler;
        private bool _defaultShowMultiCurve;
        private InputStimulusType _defaultInputStimulus;
        private bool _defaultShowInputStimulus;
        private bool _defaultShowDeviceGain;
        /// <summary>
        /// Re-reads the manager from the controller on each access; the constructor and Dispose
        /// both subscribe and unsubscribe through it.
        /// </summary>
        private FittingDataManager FittingDataManager { get { return _fittingController.Model.FittingDataManager; } }

        public GraphDisplayModeMediator(ProFitFittingController fittingController)
        {
            _fittingController = fittingController;
            // The level unit must be FrequencyGain or FrequencyOutput here, otherwise
            // LevelUnitToGraphDisplayType throws and construction fails.
            _defaultGraphDisplayType = LevelUnitToGraphDisplayType(FittingDataManager.LevelUnit);
            _defaultCoupler = FittingDataManager.Coupler;
            _defaultShowMultiCurve = false;
            _defaultInputStimulus = FittingDataManager.InputStimulus;
            _defaultShowInputStimulus = false;
            _defaultShowDeviceGain = true;
            // The public state starts equal to the defaults without any view check.
            // ShowingGraphIndicatorButtons keeps its false default until the first refresh clamps
            // everything.
            CurrentGraphDisplayType = _defaultGraphDisplayType;
            ShowMultiCurve = _defaultShowMultiCurve;
            ShowInputStimulus = _defaultShowInputStimulus;
            ShowDeviceGain = _defaultShowDeviceGain;
            FittingDataManager.DefaultInputStimulusChanged += FittingDataManager_DefaultInputStimulusChanged;
            FittingDataManager.RealTimeManager.RealTimeRunnerStatus.AnyValueChanged += RealTimeManager_RealTimeStatusChanged;
            FittingDataManager.Instruments.Right.ModelAndTargetParameters.SwitchedToRealEarResponse += ModelAndTargetParameters_SwitchedToRealEarResponse;
            FittingDataManager.Instruments.Left.ModelAndTargetParameters.SwitchedToRealEarResponse += ModelAndTargetParameters_SwitchedToRealEarResponse;
            // The SwitchedToRealEarResponse handlers only catch later switches, so an instrument
            // that already forces real ear response is applied here. If no fitting view is active
            // yet, only the defaults change, because the refresh returns early.
            if (FittingDataManager.Instruments.Any(fi => fi.ModelAndTargetParameters.ForcesRealEarResponse))
            {
                SwitchToRealEarResponse();
            }
        }

        /// <summary>
        /// Detaches exactly the four handlers attached in the constructor; until this runs, the
        /// manager's events keep referencing this mediator and keep triggering refreshes.
        /// </summary>
        public void Dispose()
        {
            FittingDataManager.DefaultInputStimulusChanged -= FittingDataManager_DefaultInputStimulusChanged;
            FittingDataManager.RealTimeManager.RealTimeRunnerStatus.AnyValueChanged -= RealTimeManager_RealTimeStatusChanged;
            FittingDataManager.Instruments.Right.ModelAndTargetParameters.SwitchedToRealEarResponse -= ModelAndTargetParameters_SwitchedToRealEarResponse;
            FittingDataManager.Instruments.Left.ModelAndTargetParameters.SwitchedToRealEarResponse -= ModelAndTargetParameters_SwitchedToRealEarResponse;
        }
        #endregion variables & constructor/dispose

        #region Gain & ViewMode

        /// <summary>
        /// Derived from CurrentGraphDisplayType, so it only changes inside RefreshGraphDisplayType,
        /// which is where ShowingGainChanged is raised.
        /// </summary>
        public bool ShowingGain { get { return CurrentGraphDisplayType == GraphDisplayType.FrequencyGain; } }
        public event EventHandler ShowingGainChanged;

        public GraphDisplayType CurrentGraphDisplayType { get; private set; }
        public event EventHandler CurrentGraphDisplayTypeChanged;

        /// <summary>
        /// Maps only the two graph types to level units; any other value throws.
        /// </summary>
        private static LevelUnit GraphDisplayTypeToLevelUnit(GraphDisplayType graphDisplayType)
        {
            switch (graphDisplayType)
            {
                case GraphDisplayType.FrequencyOutput:
                    return LevelUnit.FrequencyOutput;
                case GraphDisplayType.FrequencyGain:
                    return LevelUnit.FrequencyGain;
            }
            throw new ArgumentException("Invalid GraphDisplayType");
        }

        /// <summary>
        /// Inverse of GraphDisplayTypeToLevelUnit, with the same two-value limit.
        /// </summary>
        private static GraphDisplayType LevelUnitToGraphDisplayType(LevelUnit viewMode)
        {
            switch (viewMode)
            {
                case LevelUnit.FrequencyGain:
                    return GraphDisplayType.FrequencyGain;
                case LevelUnit.FrequencyOutput:
                    return GraphDisplayType.FrequencyOutput;
            }
            throw new ArgumentException("Invalid ViewMode");
        }

        /// <summary>
        /// Snapshots the old type and gain flag first so events can be raised only on real change.
        /// It clamps the default against the view and writes the level unit to the manager only
        /// when it differs.
        /// </summary>
        private void RefreshGraphDisplayType(IFittingView currentFittingView)
        {
            var oldCurrentGraphDisplayType = CurrentGraphDisplayType;
            var oldShowingGain = ShowingGain;
            CurrentGraphDisplayType = IsGraphDisplayTypeCurrentlySupported(_defaultGraphDisplayType, currentFittingView);
            var fittingDataManagerGraphDisplayType = GraphDisplayTypeToLevelUnit(CurrentGraphDisplayType);
            if (FittingDataManager.LevelUnit != fittingDataManagerGraphDisplayType)
            {
                FittingDataManager.LevelUnit = fittingDataManagerGraphDisplayType;
            }
            // ShowingInputStimulus and ShowingDeviceGain are derived from ShowingGain, so all
            // three events go out together. For example, moving from output to gain with both Show
            // flags true turns ShowingInputStimulus from true to false and ShowingDeviceGain from
            // false to true.
            if (oldShowingGain != ShowingGain)
            {
                ShowingGainChanged?.Invoke(this, EventArgs.Empty);
                ShowingInputStimulusChanged?.Invoke(this, EventArgs.Empty);
                ShowingDeviceGainChanged?.Invoke(this, EventArgs.Empty);
            }
            if (oldCurrentGraphDisplayType != CurrentGraphDisplayType)
            {
                CurrentGraphDisplayTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the desired type if the view supports it, otherwise the other type, without
        /// checking that the other one is supported. For example, FrequencyOutput on a view lacking
        /// OutputGraph yields FrequencyGain.
        /// </summary>
        private GraphDisplayType IsGraphDisplayTypeCurrentlySupported(GraphDisplayType desiredGraphDisplayType, IFittingView currentFittingView)
        {
            switch (desiredGraphDisplayType)
            {
                case GraphDisplayType.FrequencyOutput:
                    return currentFittingView.SupportsFeature(FittingFeatures.OutputGraph) ? GraphDisplayType.FrequencyOutput : GraphDisplayType.FrequencyGain;
                case GraphDisplayType.FrequencyGain:
                    return currentFittingView.SupportsFeature(FittingFeatures.GainGraph) ? GraphDisplayType.FrequencyGain : GraphDisplayType.FrequencyOutput;
            }
            throw new ArgumentException("Invalid GraphDisplayType");
        }
        #endregion Gain & ViewMode

        #region Coupler
        /// <summary>
        /// Reads straight from the manager, so it reflects whatever the last refresh or any other
        /// writer set.
        /// </summary>
        public CouplerMode Coupler { get { return FittingDataManager.Coupler; } }
        public event EventHandler CouplerChanged;
        /// <summary>
        /// Same two-way fallback as the graph type: an unsupported Occluded becomes Open and vice
        /// versa. Other enum values throw.
        /// </summary>
        private CouplerMode IsCouplerValueCurrentlySupported(CouplerMode desiredCoupler, IFittingView currentFittingView)
        {
            switch (desiredCoupler)
            {
                case CouplerMode.Occluded:
                    return currentFittingView.SupportsFeature(FittingFeatures.OccludedCoupler) ? CouplerMode.Occluded : CouplerMode.Open;
                case CouplerMode.Open:
                    return currentFittingView.SupportsFeature(FittingFeatures.OpenCoupler) ? CouplerMode.Open : CouplerMode.Occluded;
            }

            throw new ArgumentException("Invalid Coupler: " + desiredCoupler);
        }
        #endregion Coupler

        #region InputStimulus
        public InputStimulusType InputStimulus { get { return FittingDataManager.InputStimulus; } }
        public event EventHandler InputStimulusChanged;
        /// <summary>
        /// Speech is kept when the view supports the NoiseInputStimulus feature and Sweep when it
        /// supports SweepInputStimulus; otherwise the other value is returned.
        /// </summary>
        private InputStimulusType IsInputStimulusValueCurrentlySupported(InputStimulusType desiredInputStimulus, IFittingView currentFittingView)
        {
            switch (desiredInputStimulus)
            {
                case InputStimulusType.Speech:
                    return currentFittingView.SupportsFeature(FittingFeatures.NoiseInputStimulus) ? InputStimulusType.Speech : InputStimulusType.Sweep;
                case InputStimulusType.Sweep:
                    return currentFittingView.SupportsFeature(FittingFeatures.SweepInputStimulus) ? InputStimulusType.Sweep : InputStimulusType.Speech;
            }

            throw new ArgumentException("Invalid InputStimulus: " + desiredInputStimulus);
        }
        #endregion InputStimulus

        #region Show MultiCurve
        /// <summary>
        /// Mirrors ShowMultiCurve; exists to satisfy IShowingMultiCurve.
        /// </summary>
        public bool ShowingMultiCurve { get { return ShowMultiCurve; } }
        public event EventHandler ShowingMultiCurveChanged;

        public bool ShowMultiCurve { get; private set; }
        /// <summary>
        /// Clamps the stored default against the view and raises ShowingMultiCurveChanged only when
        /// the result differs from the previous value.
        /// </summary>
        private void RefreshShowMultiCurve(IFittingView currentFittingView)
        {
            var oldValue = ShowMultiCurve;
            ShowMultiCurve = IsShowMultiCurveCurrentlySupported(_defaultShowMultiCurve, currentFittingView);
            if (oldValue != ShowMultiCurve)
            {
                ShowingMultiCurveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A false request always stays false; true survives only if the view has MultiCurveGraph.
        /// </summary>
        private bool IsShowMultiCurveCurrentlySupported(bool desiredShowMultiCurve, IFittingView currentFittingView)
        {
            return desiredShowMultiCurve && currentFittingView.SupportsFeature(FittingFeatures.MultiCurveGraph);
        }
        #endregion Show MultiCurve

        #region Show Input Stimulus
        /// <summary>
        /// The overlay is only shown in output mode, so this can change either through
        /// ShowInputStimulus or through ShowingGain.
        /// </summary>
        public bool ShowingInputStimulus { get { return ShowInputStimulus && !ShowingGain; } }
        public event EventHandler ShowingInputStimulusChanged;

        public bool ShowInputStimulus { get; private set; }
        /// <summary>
        /// Raises ShowingInputStimulusChanged on a change of the stored flag; the flip caused by
        /// the gain mode is signalled from RefreshGraphDisplayType instead.
        /// </summary>
        private void RefreshShowInputStimulus(IFittingView currentFittingView)
        {
            var oldValue = ShowInputStimulus;
            ShowInputStimulus = IsShowInputStimulusCurrentlySupported(_defaultShowInputStimulus, currentFittingView);
            if (oldValue != ShowInputStimulus)
            {
                ShowingInputStimulusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool IsShowInputStimulusCurrentlySupported(bool desiredShowInputStimulus, IFittingView currentFittingView)
        {
            return desiredShowInputStimulus && currentFittingView.SupportsFeature(FittingFeatures.InputStimulus);
        }
        #endregion Show Input Stimulus

        #region Show Device Gain
        /// <summary>
        /// The reverse of ShowingInputStimulus: device gain is only shown while the graph is in
        /// gain mode.
        /// </summary>
        public bool ShowingDeviceGain { get { return ShowDeviceGain && ShowingGain; } }
        public event EventHandler ShowingDeviceGainChanged;

        public bool ShowDeviceGain { get; private set; }
        private void RefreshShowDeviceGain(IFittingView currentFittingView)
        {
            var oldValue = ShowDeviceGain;
            ShowDeviceGain = IsShowDeviceGainCurrentlySupported(_defaultShowDeviceGain, currentFittingView);
            if (oldValue != ShowDeviceGain)
            {
                ShowingDeviceGainChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gated on the GainGraph feature, the same feature that decides whether the gain graph
        /// type is kept.
        /// </summary>
        private bool IsShowDeviceGainCurrentlySupported(bool desiredShowDeviceGain, IFittingView currentFittingView)
        {
            return desiredShowDeviceGain && currentFittingView.SupportsFeature(FittingFeatures.GainGraph);
        }
        #endregion Show Device Gain

        public bool ShowingGraphIndicatorButtons { get; private set; }
        public event EventHandler ShowingGraphIndicatorButtonsChanged;
        /// <summary>
        /// Has no stored default and simply mirrors the view's GraphIndicator feature, raising its
        /// event only when that differs from the current value.
        /// </summary>
        private void RefreshShowGraphIndicatorButtons(IFittingView currentFittingView)
        {
            var supportsFeature = currentFittingView.SupportsFeature(FittingFeatures.GraphIndicator);
            if (supportsFeature != ShowingGraphIndicatorButtons)
            {
                ShowingGraphIndicatorButtons = supportsFeature;
                ShowingGraphIndicatorButtonsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Overwrites the graph type default with FrequencyOutput and the coupler default with
        /// Open, plus the other non-null arguments. Null arguments leave their defaults alone,
        /// because SetDefaultDisplayMode only applies fields with a value.
        /// </summary>
        public void SwitchToRealEarResponse()
        {
            SetDefaultDisplayMode(new GraphDisplayModeChange(null, GraphDisplayType.FrequencyOutput, false, CouplerMode.Open, null, false));
        }

        /// <summary>
        /// Uses the top-most view from ProFitController, while the public overload checks
        /// AppController's active view; both must be fitting views for anything to happen.
        /// </summary>
        private void RefreshGraphDisplayMode()
        {
            RefreshGraphDisplayMode(ProFitController.Instance.TopMostView as IFittingView);
        }

        /// <summary>
        /// With no active fitting view, a null view or a SingleFit view, the call does nothing.
        /// Stored defaults are still kept for a later refresh.
        /// </summary>
        public void RefreshGraphDisplayMode(IFittingView currentFittingView)
        {
            if (!(AppController.Instance.ActiveView is IFittingView))
                return;

            if (currentFittingView != null)
            {
                if (currentFittingView.ViewType == FittingViewType.SingleFit)
                {
                    return;
                }
                // Every manager write below happens inside this transaction scope, which is
                // disposed after the last refresh step. The graph type goes first because the
                // derived Showing flags refreshed later depend on ShowingGain.
                using (FittingDataManager.CreateBinauralEventTransaction())
                {
                    RefreshGraphDisplayType(currentFittingView);

                    var newCoupler = IsCouplerValueCurrentlySupported(_defaultCoupler, currentFittingView);
                    if (FittingDataManager.Coupler != newCoupler)
                    {
                        FittingDataManager.Coupler = newCoupler;
                        // Raised after the write, so a handler reading Coupler, which reads from
                        // the manager, already sees the new value.
                        CouplerChanged?.Invoke(this, EventArgs.Empty);
                    }

                    var newInputStimulus = IsInputStimulusValueCurrentlySupported(_defaultInputStimulus, currentFittingView);
                    if (FittingDataManager.InputStimulus != newInputStimulus)
                    {
                        FittingDataManager.InputStimulus = newInputStimulus;
                        // Same write-then-notify order as the coupler.
                        InputStimulusChanged?.Invoke(this, EventArgs.Empty);
                    }

                    RefreshShowMultiCurve(currentFittingView);
                    RefreshShowInputStimulus(currentFittingView);
                    RefreshShowDeviceGain(currentFittingView);
                    RefreshShowGraphIndicatorButtons(currentFittingView);
                }
            }
        }

        /// <summary>
        /// Each field with a value replaces one default and absent fields keep the previous one.
        /// The refresh then clamps everything against the top-most view, so the shown values may
        /// differ from what was requested.
        /// </summary>
        public void SetDefaultDisplayMode(GraphDisplayModeChange displayModeChange)
        {
            if (displayModeChange.GraphDisplayTypeChange.HasValue) _defaultGraphDisplayType = displayModeChange.GraphDisplayTypeChange.Value;
            if (displayModeChange.CouplerChange.HasValue) _defaultCoupler = displayModeChange.CouplerChange.Value;
            if (displayModeChange.InputStimulusChange.HasValue) _defaultInputStimulus = displayModeChange.InputStimulusChange.Value;
            if (displayModeChange.MultiCurveChange.HasValue) _defaultShowMultiCurve = displayModeChange.MultiCurveChange.Value;
            if (displayModeChange.ShowInputStimulusChange.HasValue) _defaultShowInputStimulus = displayModeChange.ShowInputStimulusChange.Value;
            if (displayModeChange.ShowDeviceGain.HasValue) _defaultShowDeviceGain = displayModeChange.ShowDeviceGain.Value;
            RefreshGraphDisplayMode();
        }

        /// <summary>
        /// Returns false whenever the active view is missing, is not a fitting view, or lacks
        /// GraphDisplaySettingValidation. Otherwise each present field passes only if clamping it
        /// against the view returns it unchanged. For example, MultiCurveChange false always
        /// passes, while true needs MultiCurveGraph.
        /// </summary>
        public bool CanSetDisplayMode(GraphDisplayModeChange displayModeChange)
        {
            var currentFittingView = AppController.Instance.ActiveView as IFittingView;
            if (currentFittingView != null && currentFittingView.SupportsFeature(FittingFeatures.GraphDisplaySettingValidation))
            {
                var changeNotSupported = false;
                if (displayModeChange.GraphDisplayTypeChange.HasValue)
                {
                    changeNotSupported |= !IsValueSupported(displayModeChange.GraphDisplayTypeChange.Value, currentFittingView, IsGraphDisplayTypeCurrentlySupported);
                }
                if (displayModeChange.CouplerChange.HasValue)
                {
                    changeNotSupported |= !IsValueSupported(displayModeChange.CouplerChange.Value, currentFittingView, IsCouplerValueCurrentlySupported);
                }
                if (displayModeChange.InputStimulusChange.HasValue)
                {
                    changeNotSupported |= !IsValueSupported(displayModeChange.InputStimulusChange.Value, currentFittingView, IsInputStimulusValueCurrentlySupported);
                }
                if (displayModeChange.MultiCurveChange.HasValue)
                {
                    changeNotSupported |= !IsValueSupported(displayModeChange.MultiCurveChange.Value, currentFittingView, IsShowMultiCurveCurrentlySupported);
                }
                if (displayModeChange.ShowInputStimulusChange.HasValue)
                {
                    changeNotSupported |= !IsValueSupported(displayModeChange.ShowInputStimulusChange.Value, currentFittingView, IsShowInputStimulusCurrentlySupported);
                }
                if (displayModeChange.ShowDeviceGain.HasValue)
                {
                    changeNotSupported |= !IsValueSupported(displayModeChange.ShowDeviceGain.Value, currentFittingView, IsShowDeviceGainCurrentlySupported);
                }
                return !changeNotSupported;
            }
            return false;
        }

        /// <summary>
        /// The struct constraint lets Equals compare values. The check passes when the clamp
        /// function hands back the same value it was given.
        /// </summary>
        private bool IsValueSupported<T>(T t, IFittingView currentFittingView, GetSupportedValue<T> getSupportedValue)
            where T : struct
        {
            return t.Equals(getSupportedValue(t, currentFittingView));
        }

        private delegate T GetSupportedValue<T>(T t, IFittingView currentFittingView);

        /// <summary>
        /// Compares each present field against what is currently shown. Note that
        /// ShowInputStimulusChange is compared with the derived ShowingInputStimulus, while
        /// ShowDeviceGain is compared with the stored ShowDeviceGain flag. For example, in gain
        /// mode a request with ShowInputStimulusChange true reports false even if the stored flag
        /// is true.
        /// </summary>
        public bool IsInDisplayMode(GraphDisplayModeChange displayModeChange)
        {
            var changeDoesNotExist = false;
            if (displayModeChange.GraphDisplayTypeChange.HasValue)
            {
                changeDoesNotExist |= !(displayModeChange.GraphDisplayTypeChange.Value == CurrentGraphDisplayType);
            }
            if (displayModeChange.CouplerChange.HasValue)
            {
                changeDoesNotExist |= !(displayModeChange.CouplerChange.Value == FittingDataManager.Coupler);
            }
            if (displayModeChange.InputStimulusChange.HasValue)
            {
                changeDoesNotExist |= !(displayModeChange.InputStimulusChange.Value == FittingDataManager.InputStimulus);
            }
            if (displayModeChange.MultiCurveChange.HasValue)
            {
                changeDoesNotExist |= !(displayModeChange.MultiCurveChange.Value == ShowingMultiCurve);
            }
            if (displayModeChange.ShowInputStimulusChange.HasValue)
            {
                changeDoesNotExist |= !(displayModeChange.ShowInputStimulusChange.Value == ShowingInputStimulus);
            }
            if (displayModeChange.ShowDeviceGain.HasValue)
            {
                changeDoesNotExist |= !(displayModeChange.ShowDeviceGain.Value == ShowDeviceGain);
            }
            return !changeDoesNotExist;
        }

        /// <summary>
        /// When the new default stimulus would be clamped away by the top-most fitting view, this
        /// sets PreventAutomaticChange on the event args for the manager to read after the handler
        /// returns; with no fitting view nothing is set.
        /// </summary>
        private void FittingDataManager_DefaultInputStimulusChanged(object sender, DefaultInputStimulusChangedEventArgs e)
        {
            var currentFittingView = ProFitController.Instance.TopMostView as IFittingView;
            if (currentFittingView != null &&
                IsInputStimulusValueCurrentlySupported(e.NewDefaultInputStimulus, currentFittingView) != e.NewDefaultInputStimulus)
            {
                e.PreventAutomaticChange = true;
            }
        }

        /// <summary>
        /// Only changes that include CalibratingHearingAid trigger a refresh. It is queued with
        /// BeginInvoke on the application dispatcher, so it runs later on the UI thread rather than
        /// inside this handler.
        /// </summary>
        private void RealTimeManager_RealTimeStatusChanged(object sender, IValueChangedEventArgs<RealTimeStatus> e)
        {
            if (e.ValueChangeIncludes(RealTimeStatus.CalibratingHearingAid))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshGraphDisplayMode();
                }));
            }
        }

        /// <summary>
        /// Shared by the left and right instruments, so a switch on either side resets the defaults
        /// for both.
        /// </summary>
        private void ModelAndTargetParameters_SwitchedToRealEarResponse(object sender, EventArgs e)
        {
            SwitchToRealEarResponse();
        }

        /// <summary>
        /// Builds the y-axis title from the given side's virtual hearing aid, the manager's current
        /// coupler and the level unit of the displayed graph type.
        /// </summary>
        public string GetGraphDisplayModeTitle(Side side)
        {
            var viewMode = GraphDisplayTypeToLevelUnit(CurrentGraphDisplayType);
            var coupler = FittingDataManager.Coupler;
            return CommonFittingDataFunctions.GetYAxisDisplayName(FittingDataManager.Instruments[side].VirtualHearingAid, coupler, viewMode);
        }

        #region IPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion IPropertyChanged
    }
}
