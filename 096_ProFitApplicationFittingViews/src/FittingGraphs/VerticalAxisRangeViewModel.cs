/*
 * Keeps the vertical scroll position of one ear side's fitting graph placed over the curves it
 * shows. While active, the view model listens for binaural data changes and multicurve toggles;
 * each trigger, or the CenterCurves command, leads to PerformAutoCenter, which picks a strategy by
 * the displayed graph type and writes a scroll offset to the owning FittingGraphViewModel, and for
 * some graph types to the other side's graph too. Delayed requests are queued on the WPF
 * dispatcher at background priority, and a flag merges repeated requests into one pass. Frequency
 * translation centring combines the ranges that both sides' instances report before rounding.
 * FittingGraphViewModel must be assigned before activation because the centring pass reads it.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System.Linq;
using PRINOZO.Common.EAModel;
using System.Collections.Generic;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// The NonShared creation policy makes MEF build a separate instance for every importer instead
    /// of sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class VerticalAxisRangeViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Created on first read of CenterCurves and reused after that.
        /// </summary>
        private DelegateCommand _CenterCurves;
        /// <summary>
        /// Axis bounds for gain units; UpdateMinMaxValues uses them to give a span of 110.
        /// </summary>
        public const double GainViewMinValue = -20;
        public const double GainViewMaxValue = 90;
        /// <summary>
        /// Axis bounds for output (dBSPL) units; UpdateMinMaxValues uses them to give a span of
        /// 150.
        /// </summary>
        public const double OutputViewMinValue = 0;
        public const double OutputViewMaxValue = 150;
        /// <summary>
        /// Height of the viewport in graph units. It is the floor of the FORE/Aided offset, the
        /// fixed ACE offset and the span that frequency translation ranges are trimmed to.
        /// </summary>
        const double VpHeightInGraphUnits = 100;

        // the vertical axis and Y range of the graph that have been centered on the curves
        private VerticalAxisData _yAxisData                = new VerticalAxisData { Max = 0, Min = OutputViewMaxValue, VpRatio = (VpHeightInGraphUnits / Math.Abs(OutputViewMaxValue)) };
        /// <summary>
        /// As in UpdateMinMaxValues, Max receives the lower bound (0) and Min the upper (150), with
        /// VpRatio 100/150 ≈ 0.667. GetYAxisRangeOfImportantFTDataForSide uses this Max as its
        /// fallback minimum.
        /// </summary>
        private VerticalAxisData _frequencyTranslationYAxisData = new VerticalAxisData { Max = 0, Min = OutputViewMaxValue, VpRatio = (VpHeightInGraphUnits / Math.Abs(OutputViewMaxValue)) };
        /// <summary>
        /// Only exposed through VerifyComfortYAxisData and never reassigned here.
        /// </summary>
        private VerticalAxisData _verifyComfortYAxisData   = new VerticalAxisData { Max = 0, Min = OutputViewMaxValue, VpRatio = (VpHeightInGraphUnits / Math.Abs(OutputViewMaxValue)) };

        private ResponseCurveViewModel _ResponseCurves;
        /// <summary>
        /// Set when a delayed pass is queued and cleared when that pass starts, so further delayed
        /// requests that arrive before it runs do not queue more passes.
        /// </summary>
        private bool _updateInProgress = false;
        /// <summary>
        /// Built on first read of AudiometerYAxisData.
        /// </summary>
        private VerticalAxisData _audiometerYAxisData;


        [ImportingConstructor]
        public VerticalAxisRangeViewModel(IFittingViewModelContext vmContext) : base(vmContext)
        {
        }

        [Import]
        public FittingSide Side { get; set; }

        [Import]
        public IBinauralFittingDataProvider BinauralFittingDataProvider { get; set; }

        [Import]
        public IShowingMulticurve ShowingMulticurve { get; set; }

        [Import]
        public ResponseCurveViewModel ResponseCurves
        {
            get { return _ResponseCurves; }
            set { _ResponseCurves = value; }
        }

        [Import]
        public ISuspendGraphAutoCentering SuspendGraphAutoCentering { get; set; }

        /// <summary>
        /// Assigned from inside the assembly. It supplies the graph type, the curves, the other
        /// side's graph and the scroll offsets written by every centring path.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; internal set;}

        public DelegateCommand CenterCurves
        {
            get
            {
                // Running the command ignores its parameter and centres both sides at once,
                // without delay.
                if (_CenterCurves == null)
                    _CenterCurves = new DelegateCommand(param => PerformAutoCenterAllSides());
                return _CenterCurves;
            }
        }

        public VerticalAxisData YAxisData
        {            
            get { return _yAxisData;  }
            // The only axis property assigned through SetProperty; UpdateMinMaxValues replaces the
            // whole object here instead of changing its fields.
            set { SetProperty(ref _yAxisData, value, "YAxisData"); }
        }

        public VerticalAxisData FrequencyTranslationYAxisData
        {
            get { return _frequencyTranslationYAxisData; }
        }

        public VerticalAxisData VerifyComfortYAxisData
        {
            get { return _verifyComfortYAxisData; }
        }


        /// <summary>
        /// Looks up this side's instrument in the base class's Instruments collection, indexed by
        /// Side.
        /// </summary>
        IFittingInstrument FittingInstrument { get { return Instruments[Side]; } }

        /// <summary>
        /// Override SetActive.  Assume that it won't be activated if no levelunit
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            // Handlers are attached only while active and removed in SetInactive. An immediate
            // pass then aligns the graph with the current data.
            BinauralFittingDataProvider.BinauralFittingDataChanged += OnBinauralFittingDataChanged;
            ShowingMulticurve.ShowingMultiCurveChanged += OnShowingMultiCurveChanged;
            PerformAutoCenter(false);
        }

        /// <summary>
        /// Override SetInactive
        /// </summary>
        protected override void SetInactive()
        {
            // Removes the same two handlers that SetActive attached, before the base class marks
            // the view inactive.
            BinauralFittingDataProvider.BinauralFittingDataChanged -= OnBinauralFittingDataChanged;
            ShowingMulticurve.ShowingMultiCurveChanged -= OnShowingMultiCurveChanged;
            base.SetInactive();
        }


        /// <summary>
        /// Delegated callback to handle the aggregated binaural instrument data changed event
        /// </summary>
        private void OnBinauralFittingDataChanged(object sender, BinauralFittingDataChangedEventArgs e)
        {
            // Centres only when the event asks for it and centring is not suspended. The delayed
            // form lets a burst of changes cause a single pass.
            if (e.AutoCenterRequired && !SuspendGraphAutoCentering.IsGraphAutoCenteringSuspended)
            {
                PerformAutoCenter(true);
            }
        }

        private void OnShowingMultiCurveChanged(object sender, EventArgs e)
        {
            // Runs a pass at once; unlike the data-changed handler, it does not check the
            // suspension setting.
            PerformAutoCenter();
        }

        private void PerformAutoCenterAllSides()
        {
            // The other side's instance is centred first, then this one, both synchronously.
            if (FittingGraphViewModel.OtherGraphViewModel != null)
            {                
                FittingGraphViewModel.OtherGraphViewModel.VerticalAxisRange.PerformAutoCenter(false);
            }

            PerformAutoCenter(false);
        }

        /// <summary>
        /// Encapsulates the dispatcher call back
        /// </summary>
        public void PerformAutoCenter(bool delay)
        {
            // With delay the pass is queued once until it runs. Without delay it runs now and
            // leaves the flag alone, so a pass that is already queued still runs later.
            if (delay)
            {
                if (!_updateInProgress)
                {
                    // Background priority runs the pass after pending work of higher priority on
                    // the dispatcher.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(PerformAutoCenter),System.Windows.Threading.DispatcherPriority.Background,null);
                    _updateInProgress = true;
                }
            }
            else
                PerformAutoCenter();
        }

        private void PerformAutoCenter()
        {
            // Cleared before any early return, so a later delayed request can queue a new pass
            // even when this one does nothing.
            _updateInProgress = false;
            if (!IsActive)
               return;

            // The visibility of the four response curves decides which curves the strategy
            // calculations take into account.
            bool isSoftCurve = ResponseCurves.Soft.IsVisible;
            bool isAverageCurve = ResponseCurves.Average.IsVisible;
            bool isLoudCurve = ResponseCurves.Loud.IsVisible;
            bool isMaxOutputCurve = ResponseCurves.MaxOutput.IsVisible;

            if (FittingGraphViewModel != null)
            {
                // Frequency translation offsets are recomputed on every pass, whatever graph type
                // is shown.
                AutoCenterFrequencyTranslationGraphs();
            }

            if (FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.VerifyComfort)
            {
                // For Verify Comfort the average curve is always passed as hidden. There is no
                // return afterwards, so the later graph type checks still run.
                IAutoCenterResult acr = BinauralFittingDataProvider.CalculateAutoCenterStrategy<VerifyLoudnessSpectrums>(
                    isSoftCurve,
                    false,
                    isLoudCurve,
                    isMaxOutputCurve,
                    FittingGraphViewModel.GetModelInputSource);
                FittingGraphViewModel.VerifyComfort.VCScrollOffset = acr.YAxisMax;
            }


            if ((FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.FORE) || 
                (FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.Aided))
            {
                // Starts at the viewport height, so the offset is never below 100.
                var maximumValue = VpHeightInGraphUnits;

                var graphValues = new List<double>();
                // Highest UCL and threshold values of both sides; a missing curve or side adds 0.
                graphValues.Add(FittingGraphViewModel.AudiogramCurves?.UCLCurve?.Values.Max()?? default(double));
                graphValues.Add(FittingGraphViewModel.AudiogramCurves?.ThresholdCurve?.Values.Max() ?? default(double));
                graphValues.Add(FittingGraphViewModel.OtherGraphViewModel?.AudiogramCurves?.UCLCurve?.Values.Max() ?? default(double));
                graphValues.Add(FittingGraphViewModel.OtherGraphViewModel?.AudiogramCurves?.ThresholdCurve?.Values.Max() ?? default(double));

                maximumValue = Math.Max(maximumValue, graphValues.Max());

                // Rounds up to the next multiple of 10: 113 gives (int)11.3 = 11, so 120; 110
                // stays 110.
                if (maximumValue != (int)(maximumValue / 10) * 10)
                {
                    maximumValue = ((int)(maximumValue / 10) + 1) * 10;
                }

                // Both sides get the same offset so their graphs stay aligned.
                FittingGraphViewModel.ScrollOffset = maximumValue;
                if (FittingGraphViewModel.OtherGraphViewModel != null)
                {
                    FittingGraphViewModel.OtherGraphViewModel.ScrollOffset = maximumValue;
                }

                return;
            }

            ////If ACE only
            if (FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.ACE)
            {
                // ACE always scrolls to the viewport height, 100.
                FittingGraphViewModel.ScrollOffset = VpHeightInGraphUnits;
                return;
            }


            ////Env. noise only
            if (FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.BackgroundNoise)
            {
                // Background noise always scrolls to 0.
                FittingGraphViewModel.ScrollOffset = 0;
                return;
            }

            // The remaining graph types need the instrument's model parameters; without them the
            // axis and offset stay as they are.
            if (FittingInstrument != null && FittingInstrument.ModelAndTargetParameters != null)
            {
                IAutoCenterResult centerStrategyResult = null;

                // Multicurve mode chooses multispectrum data, and the level unit chooses gain or
                // output spectrums. Any other unit returns without touching the axis or the
                // offset.
                if (ShowingMulticurve.ShowingMultiCurve)
                {
                    switch (FittingInstrument.ModelAndTargetParameters.LevelUnit)
                    {
                        case LevelUnit.Gain:
                            centerStrategyResult = BinauralFittingDataProvider.CalculateAutoCenterStrategy<ModelMultispectrumGainSpectrums>(
                                isSoftCurve, isAverageCurve, isLoudCurve, isMaxOutputCurve,
                                FittingGraphViewModel.GetModelInputSource);
                            break;
                        case LevelUnit.dBSPL:
                            centerStrategyResult = BinauralFittingDataProvider.CalculateAutoCenterStrategy<ModelMultispectrumOutputSpectrums>(
                                isSoftCurve, isAverageCurve, isLoudCurve, isMaxOutputCurve,
                                FittingGraphViewModel.GetModelInputSource);
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    switch (FittingInstrument.ModelAndTargetParameters.LevelUnit)
                    {
                        case LevelUnit.Gain:
                            centerStrategyResult = BinauralFittingDataProvider.CalculateAutoCenterStrategy<ModelGainSpectrums>(
                                isSoftCurve, isAverageCurve, isLoudCurve, isMaxOutputCurve,
                                FittingGraphViewModel.GetModelInputSource);
                            break;
                        case LevelUnit.dBSPL:
                            centerStrategyResult = BinauralFittingDataProvider.CalculateAutoCenterStrategy<ModelOutputSpectrums>(
                                isSoftCurve, isAverageCurve, isLoudCurve, isMaxOutputCurve,
                                FittingGraphViewModel.GetModelInputSource);
                            break;
                        default:
                            return;
                    }
                }

                // The axis range is replaced before the offset is written, so the new offset is
                // applied against the range for the current unit.
                UpdateMinMaxValues(); // the min and max values vary depending on the unit of input sound level
                // Reset to 0 first, so 0 stays in place when no result is available.
                FittingGraphViewModel.ScrollOffset = 0;
                if (centerStrategyResult != null && FittingGraphViewModel != null)
                {
                    double yAxisMin = centerStrategyResult.YAxisMax;
                    FittingGraphViewModel.ScrollOffset = yAxisMin;
                }
            }
        }

        /// <summary>
        /// Output units give 0..150 and VpRatio 100/150 ≈ 0.667; gain units give -20..90 and
        /// VpRatio 100/110 ≈ 0.909.
        /// </summary>
        private void UpdateMinMaxValues()
        {
            var min = 0d;
            var max = OutputViewMaxValue;

            if (FittingInstrument.ModelAndTargetParameters.LevelUnit == LevelUnit.Gain)
            {
                min = GainViewMinValue;
                max = GainViewMaxValue;
            }

            var vpRatio = VpHeightInGraphUnits / Math.Abs(max - min);

            // The lower bound goes into Max and the upper into Min, the same layout as the field
            // initializers.
            YAxisData = new VerticalAxisData { Max = min, Min = max, VpRatio = vpRatio };
        }

        /// <summary>
        /// Gives the span of this side's frequency translation curves that matters. Max is the
        /// maximum output curve's peak when that curve is shown, otherwise the modelled S-curve's
        /// peak; min is the input S-curve's lowest point when shown. Any span over 100 is cut by
        /// raising min. Example with the input curve hidden: min 20, max 140, modelled peak 100
        /// gives diff 20 and diff2 100−20−30 = 50, so min becomes 40 and the span is exactly 100;
        /// with a modelled peak of 60, diff2 is 10, so min becomes 30 and the span stays 110.
        /// </summary>
        internal void GetYAxisRangeOfImportantFTDataForSide(out double min, out double max)
        {
            min = _frequencyTranslationYAxisData.Max;
            max = min + VpHeightInGraphUnits;

            var importantFTData = FittingGraphViewModel.FrequencyTranslationCurves.ModeledSCurve;
            // Without a modelled S-curve the default of 0..100 from the axis field is returned.
            if (importantFTData == null)
                return;

            // Enumerable.Min and Max throw on an empty sequence, so the modelled curve must hold
            // at least one point here.
            min = importantFTData.Min(kvp => kvp.Value);
            max = importantFTData.Max(kvp => kvp.Value);

            if (FittingGraphViewModel.ResponseCurves.MaxOutput.IsVisible && FittingGraphViewModel.ResponseCurves.MaxOutput.Curve != null)
            {
                max = FittingGraphViewModel.ResponseCurves.MaxOutput.Curve.Max(kvp => kvp.Value);
            }

            if (FittingGraphViewModel.FrequencyTranslationCurves.IsInputSCurveVisible &&
                FittingGraphViewModel.FrequencyTranslationCurves.InputSCurve != null)
            {
                min = FittingGraphViewModel.FrequencyTranslationCurves.InputSCurve.Min(kvp => kvp.Value);
            }

            if (max - min > VpHeightInGraphUnits)
            {
                var diff = (max - min) - VpHeightInGraphUnits;
                // If the input S-curve is shown but null, min is left as it is even though the
                // span is over 100.
                if (FittingGraphViewModel.FrequencyTranslationCurves.IsInputSCurveVisible)
                {
                    if (FittingGraphViewModel.FrequencyTranslationCurves.InputSCurve != null)
                    {
                        // min may rise by at most 10 below the input S-curve's peak.
                        var diff2 = FittingGraphViewModel.FrequencyTranslationCurves.InputSCurve.Max(kvp => kvp.Value) - min - 10;
                        if (diff2 >= diff)
                        {
                            min = min + diff;
                        }
                        else
                        {
                            min = min + diff2;

                        }
                    }
                }
                else
                {
                    // min may rise by at most 30 below the modelled S-curve's peak.
                    var diff2 = importantFTData.Max(kvp => kvp.Value) - min - 30;
                    if (diff2 >= diff)
                    {
                        min = min + diff;
                    }
                    else
                    {
                        min = min + diff2;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the midpoint of the combined range of both sides and adds 50, half the viewport
        /// height. Example: ranges 40..120 and 30..130 combine to 30..130, midpoint 80, giving 130.
        /// Unlike the FORE/Aided path, there is no floor of 100 here.
        /// </summary>
        public void AutoCenterFrequencyTranslationGraphs()
        {
            double maximumValue;
            double minWCenterCurve;
            double maxWCenterCurve;
            GetYAxisRangeOfImportantFTDataForSide(out minWCenterCurve, out maxWCenterCurve);
            if (FittingGraphViewModel.OtherGraphViewModel != null)
            {
                double otherMinWCenterCurve;
                double otherMaxWCenterCurve;
                
                // The other side's own instance computes its range from its own curves.
                FittingGraphViewModel.OtherGraphViewModel.VerticalAxisRange.GetYAxisRangeOfImportantFTDataForSide(out otherMinWCenterCurve, out otherMaxWCenterCurve);
                var minCurve = Math.Min(minWCenterCurve, otherMinWCenterCurve);
                var maxCurve = Math.Max(maxWCenterCurve, otherMaxWCenterCurve);
                var centerCurve = minCurve + ((maxCurve - minCurve) / 2.0);
                centerCurve = centerCurve + 50;
                maximumValue = centerCurve;
            }
            else
            {
                double centerCurve = minWCenterCurve + ((maxWCenterCurve - minWCenterCurve) / 2.0);
                centerCurve = centerCurve + 50;
                maximumValue = centerCurve;
            }

            var graphValues = new List<double>();
            graphValues.Add(FittingGraphViewModel.AudiogramCurves?.UCLCurve?.Values.Max()?? default(double));
            graphValues.Add(FittingGraphViewModel.AudiogramCurves?.ThresholdCurve?.Values.Max()?? default(double));
            graphValues.Add(FittingGraphViewModel.OtherGraphViewModel?.AudiogramCurves?.UCLCurve?.Values.Max() ?? default(double));
            graphValues.Add(FittingGraphViewModel.OtherGraphViewModel?.AudiogramCurves?.ThresholdCurve?.Values.Max() ?? default(double));


            // Audiogram peaks can raise the offset; missing curves add 0.
            maximumValue = Math.Max(maximumValue, graphValues.Max());

            // Rounds up to a multiple of 10, e.g. 125 becomes 130.
            if (maximumValue != (int)(maximumValue / 10) * 10)
            {
                maximumValue = ((int)(maximumValue / 10) + 1) * 10;
            }

            // Both sides get the same frequency translation offset.
            FittingGraphViewModel.FrequencyTranslationCurves.FTScrollOffset = maximumValue;

            if (FittingGraphViewModel.OtherGraphViewModel != null)
            {
                FittingGraphViewModel.OtherGraphViewModel.FrequencyTranslationCurves.FTScrollOffset = maximumValue;
            }
        }

        /// <summary>
        /// A fixed range, built once on first read and reused. Here Max holds the larger value,
        /// 135, and Min holds -15.
        /// </summary>
        public VerticalAxisData AudiometerYAxisData
        {
            get
            {
                if (_audiometerYAxisData == null)
                {
                    _audiometerYAxisData = new VerticalAxisData
                    {
                        Max = 135,
                        Min = -15,
                        VpRatio = .8
                    };
                }
                return _audiometerYAxisData;
            }
        }
    }
}
