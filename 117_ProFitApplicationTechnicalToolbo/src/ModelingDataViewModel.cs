/*
 * Builds the curve groups and axis settings for a side-aware graph of hearing-aid modeling data.
 * The constructor records each supported side's marketed configuration for the legend labels.
 * BindToFitting then creates the export and selection commands, mirrors the model's RMS flag,
 * subscribes to its change event and restores a saved view state from a settings file.
 * RefreshCurves rebuilds every group from the left and right instruments and then restores the
 * selection it captured just before. Axis objects and gridline lists are cached lazily and dropped
 * whenever a range property changes, and Dispose unsubscribes and writes the view state back to
 * the same file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Windows.Input;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.MVC;
using ProFit.Application.TechnicalToolbox.ModelingView;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Graphing.GraphPrimitives;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.DataAccess;

namespace ProFit.Application.TechnicalToolbox
{
    public class ModelingDataViewModel : SideAwareGraphViewModel
    {
        /// <summary>
        /// Filled once in the constructor for the sides the side iterator yields; a side it skips
        /// stays null, and the instrument labels then show only the side name.
        /// </summary>
        private readonly Pair<IMarketedHearingAidConfiguration> _marketedHearingAidConfiguration;
        /// <summary>
        /// Lazily built by YAxisData and reset to null by RefreshYAxisData, so the next read
        /// rebuilds it from the current MinY and MaxY.
        /// </summary>
        private VerticalAxisData _yAxisData;
        private LogarithmicAxis _yAxis;
        /// <summary>
        /// Default horizontal range of 100 to 10000; the setters replace these values and
        /// invalidate the cached X axis and X gridlines.
        /// </summary>
        private double _minX = 100;
        private double _maxX = 10000;
        /// <summary>
        /// Default vertical range of -100 to 150; the setters replace these values and invalidate
        /// the cached Y axis, Y gridlines and YAxisData.
        /// </summary>
        private double _minY = -100.0;
        private double _maxY = 150.0;
        private LogarithmicAxis _xAxis;
        /// <summary>
        /// The three gridline caches are null until first read; a null value means the matching
        /// property must recompute the list from the current range.
        /// </summary>
        private IReadOnlyList<double> _minorXAxisGridlines;
        private IReadOnlyList<double> _majorXAxisGridlines;
        private IReadOnlyList<double> _majorYAxisGridlines;
        /// <summary>
        /// Local mirror of FittingModel.ShowRMSValue, kept in step in both directions by the
        /// property setter and Fitting_ShowRMSValueChanged.
        /// </summary>
        private bool _isShowingRootMeanSquared;
        /// <summary>
        /// Per-user file that BindToFitting reads to restore the view state and Dispose writes with
        /// the state captured at that moment.
        /// </summary>
        protected readonly string SettingsFile = Path.Combine(AppPathManager.LocalApplicationDataDirectory, "TechToolbox.ModelingData.settings");

        /// <summary>
        /// The configurations must be stored before BindToFitting runs, because BindToFitting
        /// raises property change notifications that can read the instrument labels.
        /// </summary>
        public ModelingDataViewModel(FittingModel fittingModel) : base(fittingModel)
        {
            _marketedHearingAidConfiguration = new Pair<IMarketedHearingAidConfiguration>();
            foreach (var side in FittingModel.SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Each side's marketed configuration is resolved from its configuration key and
                // kept for the lifetime of this view model; later changes to the instrument are
                // not picked up here.
                _marketedHearingAidConfiguration[side] = fittingModel.FittingInstruments[side].MarketedHearingAidController.MarketedHearingAidConfigurationKey.GetMarketedConfiguration();
            }
            // Commands, the RMS flag, the smoothing view model, the event subscription and the
            // restored view state all come from this call, so they exist as soon as construction
            // returns.
            BindToFitting();
        }

        public override string Title { get { return "Modeling Data"; } }

        public string XAxisLabel
        {
            get { return UITranslator.GetString(ProFitStringKeys.DialogSPecificControlIOBasedResponseLabel); }
        }

        public string RightInstrumentLabel
        {
            get
            {
                // Uses the first item of the product and series names for the right configuration;
                // with no right configuration the label is an empty prefix followed by " - Right".
                return (_marketedHearingAidConfiguration.Right == null ? "" :
                    _marketedHearingAidConfiguration.Right.ToMarketedHearingAidConfigurationKey().GetMarketedProductAndSeriesNamesAsZenrovioUsa().Item1) +
                    " - " + FittingSide.Right;
            }
        }

        public string LeftInstrumentLabel
        {
            get
            {
                // Same construction as RightInstrumentLabel, but for the left configuration and
                // the Left side name.
                return (_marketedHearingAidConfiguration.Left == null ? "" :
                    _marketedHearingAidConfiguration.Left.ToMarketedHearingAidConfigurationKey().GetMarketedProductAndSeriesNamesAsZenrovioUsa().Item1) +
                    " - " + FittingSide.Left;
            }
        }

        public string YAxisLabel { get { return UITranslator.GetString(ProFitStringKeys.SoundLevel); } }

        public bool IsFbcInProgress
        {
            // True only when the fitting data manager exists and its feedback cancellation
            // initialization reports work in progress; RefreshCurves reads this to skip the
            // feedback group while that runs.
            get { return FittingModel?.FittingDataManager?.FBCInitializationManager.TalnoMexInProgress == true; }
        }

        public double MinX
        {
            get { return _minX; }
            set
            {
                // No equality check here: every assignment raises the change notification and
                // discards the cached X axis and gridlines, even when the value is unchanged.
                _minX = value;
                OnPropertyChanged("MinX");
                RefreshXAxisData();
            }
        }

        public double MaxX
        {
            get { return _maxX; }
            set
            {
                _maxX = value;
                OnPropertyChanged("MaxX");
                RefreshXAxisData();
            }
        }

        public double MinY
        {
            get { return _minY; }
            set
            {
                // Any assignment, even of the same value, drops the cached Y axis, Y gridlines and
                // YAxisData so that they are rebuilt on the next read.
                _minY = value;
                OnPropertyChanged("MinY");
                RefreshYAxisData();
            }
        }

        public double MaxY
        {
            get { return _maxY; }
            set
            {
                _maxY = value;
                OnPropertyChanged("MaxY");
                RefreshYAxisData();
            }
        }

        public VerticalAxisData YAxisData
        {
            get
            {
                // Built on first read and cached until RefreshYAxisData clears it; the bounds come
                // from MinY and MaxY at build time.
                return _yAxisData ?? (_yAxisData = new VerticalAxisData
                {
                    Min = MaxY,
                    Max = MinY,
                    VpRatio = 1,
                });
            }
        }

        /// <summary>
        /// Clears the X caches before raising each notification, so a binding that reacts to
        /// "XAxis" reads a freshly built axis instead of the stale one.
        /// </summary>
        private void RefreshXAxisData()
        {
            _xAxis = null;
            OnPropertyChanged("XAxis");
            _minorXAxisGridlines = null;
            _majorXAxisGridlines = null;
            OnPropertyChanged("MinorXAxisGridlines");
            OnPropertyChanged("MajorXAxisGridlines");
        }

        /// <summary>
        /// Resets the Y axis, the Y gridlines and YAxisData together, because all three are derived
        /// from MinY and MaxY.
        /// </summary>
        private void RefreshYAxisData()
        {
            _yAxis = null;
            OnPropertyChanged("YAxis");
            _majorYAxisGridlines = null;
            OnPropertyChanged("MajorYAxisGridlines");
            _yAxisData = null;
            OnPropertyChanged("YAxisData");
        }

        public IAxis YAxis
        {
            get
            {
                // The axis is created on first use and reused until RefreshYAxisData clears the
                // field.
                if (_yAxis == null)
                {
                    _yAxis = new LogarithmicAxis();
                    _yAxis.SetAxisData(MinY, MaxY, 300);
                }
                return _yAxis;
            }
        }

        public IAxis XAxis
        {
            get
            {
                if (_xAxis == null)
                {
                    _xAxis = new LogarithmicAxis();
                    // The lower bound is the constant 100, so only changes to MaxX alter this axis
                    // once it is rebuilt.
                    _xAxis.SetAxisData(100, MaxX, 300);
                }
                return _xAxis;
            }
        }

        public IReadOnlyList<double> MinorXAxisGridlines
        {
            // Reading this also builds MajorXAxisGridlines if needed, because the minor lines are
            // the midpoints between consecutive major lines.
            get { return _minorXAxisGridlines ?? (_minorXAxisGridlines = CreateMinorXAxisGridlines(MajorXAxisGridlines)); }
        }

        public IReadOnlyList<double> MajorXAxisGridlines
        {
            // Majors depend only on MaxX; with the default 10000 they are 125, 250, 500, 1000,
            // 2000, 4000 and 8000.
            get { return _majorXAxisGridlines ?? (_majorXAxisGridlines = CreateMajorXAxisGridlines(MaxX)); }
        }

        public IReadOnlyList<double> MajorYAxisGridlines
        {
            // Rebuilt from the current MinY and MaxY whenever the cache has been cleared by
            // RefreshYAxisData.
            get { return _majorYAxisGridlines ?? (_majorYAxisGridlines = CreateMajorYAxisGridlines(MinY, MaxY)); }
        }

        /// <summary>
        /// Requires at least one major gridline, since the first element is read without a check;
        /// MaxX must therefore be above 125.
        /// </summary>
        private static IReadOnlyList<double> CreateMinorXAxisGridlines(IReadOnlyList<double> majorGridlines)
        {
            double min = majorGridlines[0];
            double lastValue = majorGridlines[0];

            var result = new List<double>(majorGridlines.Count);

            for (int c = 1; c < majorGridlines.Count; c++)
            {
                var currentValue = majorGridlines[c];
                // Midpoint of each adjacent pair of majors; with the default majors this gives
                // 187.5, 375, 750, 1500, 3000 and 6000.
                var halfStepValue = (lastValue + currentValue) / 2;
                // Majors increase, so every midpoint is above the first major and is kept; the
                // test only matters for input that is not ascending.
                if (halfStepValue > min)
                {
                    result.Add(halfStepValue);
                }

                lastValue = currentValue;
            }
            return result;
        }

        private static IReadOnlyList<double> CreateMajorXAxisGridlines(double max)
        {
            var list = new List<double>();
            // Starts at 125 and doubles while below max, so max itself is never a gridline; with
            // max 10000 the loop stops after 8000 because 16000 is not below it.
            for (double x = 125; x < max; x *= 2)
            {
                list.Add(x);
            }
            return list;
        }

        private static IReadOnlyList<double> CreateMajorYAxisGridlines(double min, double max)
        {
            // The capacity is only a size hint; the loop below can add one more line than this
            // count.
            var list = new List<double>((int)(max - min) / 20);
            // The bound is tested before stepping, so the first line is min + 20 and the last can
            // pass max; with -100 and 150 the lines run from -80 to 160 in steps of 20.
            while (min < max)
            {
                min += 20;
                list.Add(min);
            }
            return list;
        }

        /// <summary>
        /// Called from BindToFitting; the channel layout and the firmware platform are both read
        /// from one instrument, chosen below.
        /// </summary>
        private void CreateCommands()
        {
            // Uses the left instrument when its side is valid and the right one otherwise, so a
            // binaural fitting takes its channel layout and platform from the left side.
            var instrument = FittingModel.IsSideValid(Side.Left) ? FittingModel.LeftFittingInstrument : FittingModel.RightFittingInstrument;
            var channelConfiguration = instrument.VirtualHearingAid.ChannelConfiguration;

            ShowModelingDiagramCommand = new LinkToDocumentCommand()
            {
                Filename = "https://docs.example/sites/hamodeling/Model%20Block%20Diagram.docx"
            };

            DeselectAllCommand = new DeselectAllCurvesCommand(this);
            // Keeps third-octave frequencies strictly between 99 and 10001, which is the 100 to
            // 10000 display range inclusive.
            Export3rdOctaveCommand = new ExportVisibleCurvesCommand(this, SpectrumDefinition.ThirdOctave.Frequencies.Where(f => f > 99 && f < 10001).ToArray());
            Export100HzCommand = new ExportVisibleCurvesCommand(this, SpectrumDefinition.Broadband100.Frequencies.ToArray());
            var HearstexFrequencies = channelConfiguration.MecoFirmwareChannels.SelectToReadOnlyList(x => x.DisplayCenterFrequency);
            // Union removes duplicates and keeps first-seen order, so the list is 100, then each
            // channel's display centre, then the highest channel upper edge unless it already
            // appears.
            var modelCenters = new[] { 100 }.Union(HearstexFrequencies).Union(new[] { channelConfiguration.MecoFirmwareChannels.Max(x => x.HighFrequency) }).ToArray();
            ExportModelCentersCommand = new ExportVisibleCurvesCommand(this, modelCenters);
            // The four commands below are assigned only on platforms at or above Tesla; on older
            // platforms those properties stay null.
            if (instrument.VirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Tesla))
            {
                var teslaModelCenters = new[] { 100, 156, 469, 781, 1094, 1406, 1718, 2031, 2344, 2654, 2969, 3281, 3594, 3906, 4219, 4531, 4844, 5156, 5625, 6250, 6875, 7500, 8125, 8750, 9375, 10000 };
                ExportTeslaModelCentersCommand = new ExportVisibleCurvesCommand(this, teslaModelCenters);
                ExportBroadband24Command = new ExportVisibleCurvesCommand(this, SpectrumDefinition.Broadband24.Frequencies.ToArray());
                // A null frequency list is passed for the raw export, unlike the other exports,
                // which each get a fixed set of frequencies.
                ExportRawCommand = new ExportVisibleCurvesCommand(this, null);
                ExportCustomCommand = new ExportVisibleCurvesCustomCommand(this);
            }
        }

        public bool IsShowingRootMeanSquared
        {
            get
            {
                return _isShowingRootMeanSquared;
            }
            set
            {
                // The equality check ends the round trip: if the model raises ShowRMSValueChanged
                // after this assignment, the handler sets the same value back and nothing further
                // happens.
                if (_isShowingRootMeanSquared != value)
                {
                    _isShowingRootMeanSquared = value;

                    // The model is updated before the notification is raised, so bindings that
                    // react to the notification see the model already changed.
                    if (FittingModel != null)
                        FittingModel.ShowRMSValue = value;

                    OnPropertyChanged("IsShowingRootMeanSquared");
                }
            }
        }

        public ICommand DeselectAllCommand { get; private set; }
        public ICommand Export100HzCommand { get; private set; }
        public ICommand Export3rdOctaveCommand { get; private set; }
        public ICommand ExportModelCentersCommand { get; private set; }

        public ICommand ShowModelingDiagramCommand { get; private set; }

        // HP4+ models
        public ICommand ExportTeslaModelCentersCommand { get; private set; }
        public ICommand ExportBroadband24Command { get; private set; }
        public ICommand ExportRawCommand { get; private set; }
        public ICommand ExportCustomCommand { get; private set; }

        /// <summary>
        /// Replaced on every BindToFitting call, which then raises a change notification so that
        /// bindings pick up the new instance.
        /// </summary>
        public BinauralCheckBoxViewModel ApplyDisplaySmoothingViewModel { get; private set; }

        /// <summary>
        /// Each call adds another ShowRMSValueChanged subscription, while UnbindFromFitting removes
        /// only one, so calls to this method and to UnbindFromFitting have to be paired.
        /// </summary>
        public void BindToFitting()
        {
            CreateCommands();
            // Pulls the model's current RMS flag into this view model; the value is equal in that
            // case, so the setter writes nothing back.
            IsShowingRootMeanSquared = FittingModel.ShowRMSValue;
            ApplyDisplaySmoothingViewModel = new ApplyDisplaySmoothingViewModel(FittingModel);
            OnPropertyChanged("ApplyDisplaySmoothingViewModel");
            FittingModel.ShowRMSValueChanged += Fitting_ShowRMSValueChanged;

            // Any failure while reading or applying the saved state, such as an unreadable file or
            // a malformed state string, is logged at Info level and the view keeps its defaults.
            try
            {
                if (File.Exists(SettingsFile))
                    RestoreViewState(File.ReadAllText(SettingsFile));
            }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(GetType()).Info("Unable to restore Tech Toolbox Modeling Data settings", e);
            }
        }

        private void UnbindFromFitting()
        {
            // Only detaches the event handler; saving the settings file is done separately in
            // Dispose.
            FittingModel.ShowRMSValueChanged -= Fitting_ShowRMSValueChanged;
        }

        /// <summary>
        /// Keeps the local flag in step when the RMS setting is changed somewhere else through the
        /// fitting model.
        /// </summary>
        private void Fitting_ShowRMSValueChanged(object sender, EventArgs e)
        {
            IsShowingRootMeanSquared = FittingModel.ShowRMSValue;
        }

        public override void RefreshCurves()
        {
            // Nothing is rebuilt once the fitting model has been disposed, and the existing
            // CurveCalculations stay as they are.
            if (FittingModel.IsDisposed) return;

            // CompactOnce applies to the next blocking full collection, which the GC.Collect call
            // that follows triggers, so the large object heap is compacted before new curve data
            // is built.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            // The selection and expansion state is captured before the groups are replaced, then
            // reapplied at the end so that a refresh keeps what the user had chosen.
            var stateBeforeRefresh = CaptureViewState();

            // One picker is shared by every group built in this refresh.
            var colorPicker = new ColorPicker();

            Tree<Curve> leftModelCurve;
            Tree<Curve> rightModelCurve;
            // Only the dynamic model curves are built under CurvesLock; the other groups below are
            // built outside the lock.
            lock (CurvesLock)
            {
                leftModelCurve = CreateDynamicModelCurves(FittingModel.LeftFittingInstrument);
                rightModelCurve = CreateDynamicModelCurves(FittingModel.RightFittingInstrument);
            }
            // A root Value is set only when that side's model has a soft spectrum, so with neither
            // side modeled the refresh stops here and the previous groups remain.
            if (leftModelCurve.Value == null && rightModelCurve.Value == null) return;

            var dynamicCurves = CreateViewModel(leftModelCurve, rightModelCurve, colorPicker);
            InitializeViewModelCalculations(dynamicCurves);

            // Static curves reuse the dynamic tree just built, because the engineering curves are
            // picked out of it.
            var leftStaticModel = CreateStaticModelCurves(FittingModel.LeftFittingInstrument, leftModelCurve);
            var rightStaticModel = CreateStaticModelCurves(FittingModel.RightFittingInstrument, rightModelCurve);
            var staticCurves = CreateViewModel(leftStaticModel, rightStaticModel, colorPicker);
            // The static group is marked unsupported on both sides, expanded, and fully selected
            // by running its SelectAllCommand once.
            staticCurves.IsRightSupported = false;
            staticCurves.IsLeftSupported = false;
            staticCurves.IsExpanded = true;
            staticCurves.SelectAllCommand.Execute(null);

            var leftTargets = CreateTargetCurves(FittingModel.LeftFittingInstrument);
            var rightTargets = CreateTargetCurves(FittingModel.RightFittingInstrument);
            var targetCurves = CreateViewModel(leftTargets, rightTargets, colorPicker);
            InitializeViewModelCalculations(targetCurves);

            CurveCalculationViewModel musicTargetCurves = null;
            // The dedicated-music check uses the left instrument when its side is valid and the
            // right one otherwise, and the decision then applies to both sides.
            if (FeatureUtils.SupportsDedicatedMusic((FittingModel.IsSideValid(Side.Left) ? FittingModel.LeftFittingInstrument : FittingModel.RightFittingInstrument).VirtualHearingAid))
            {
                var leftMusicTargets = CreateMusicTargetCurves(FittingModel.LeftFittingInstrument);
                var rightMusicTargets = CreateMusicTargetCurves(FittingModel.RightFittingInstrument);
                musicTargetCurves = CreateViewModel(leftMusicTargets, rightMusicTargets, colorPicker);
                InitializeViewModelCalculations(musicTargetCurves);
            }
            var leftAudiogramCurves = CreateAudiogramCurves(FittingModel.LeftFittingInstrument);
            var rightAudiogramCurves = CreateAudiogramCurves(FittingModel.RightFittingInstrument);
            var audiogramCurves = CreateViewModel(leftAudiogramCurves, rightAudiogramCurves, colorPicker);
            InitializeViewModelCalculations(audiogramCurves);

            CurveCalculationViewModel feedbackCancellerCurves = null;
            // Feedback curves are skipped entirely while feedback cancellation initialization
            // runs, and the group is added only if either side produced at least one curve.
            if (!IsFbcInProgress)
            {
                var leftFbcCurves = CreateFeedbackCancellerCurves(FittingModel.LeftFittingInstrument);
                var rightFbcCurves = CreateFeedbackCancellerCurves(FittingModel.RightFittingInstrument);
                if (leftFbcCurves.SubValues.Count > 0 || rightFbcCurves.SubValues.Count > 0)
                {
                    feedbackCancellerCurves = CreateViewModel(leftFbcCurves, rightFbcCurves, colorPicker);
                    InitializeViewModelCalculations(feedbackCancellerCurves);
                }
            }

            CurveCalculationViewModel realEarMeasurementTargetMatchCurves = null;
            // The REM group is built when either side reports relevant auto real-ear data; the
            // side without data then contributes an empty subtree.
            if (FittingModel.LeftFittingInstrument.AutoRealEarMeasurementDataManager.HasRelevantTechnicalToolboxAutoRealEarMeasurementData ||
                FittingModel.RightFittingInstrument.AutoRealEarMeasurementDataManager.HasRelevantTechnicalToolboxAutoRealEarMeasurementData)
            {
                var remTargetMatchLeft = CreateREMTargetMatchCurves(FittingModel.LeftFittingInstrument);
                var remTargetMatchRight = CreateREMTargetMatchCurves(FittingModel.RightFittingInstrument);
                realEarMeasurementTargetMatchCurves = CreateViewModel(remTargetMatchLeft, remTargetMatchRight, colorPicker);
                InitializeViewModelCalculations(realEarMeasurementTargetMatchCurves);
            }

            CurveCalculationViewModel autoFitCurves = null;
            var leftAutoFitCurves = CreateAutoFitCurves(FittingModel.LeftFittingInstrument);
            var rightAutoFitCurves = CreateAutoFitCurves(FittingModel.RightFittingInstrument);
            // The AutoFit, real-time and streaming groups are added only when at least one side
            // has a child curve, so a group whose root has a legend but no children stays hidden.
            if (leftAutoFitCurves.SubValues.Count > 0 || rightAutoFitCurves.SubValues.Count > 0)
            {
                autoFitCurves = CreateViewModel(leftAutoFitCurves, rightAutoFitCurves, colorPicker);
                InitializeViewModelCalculations(autoFitCurves);
            }

            CurveCalculationViewModel realTimeDataCurves = null;
            var leftRealTimeDataCurves = CreateRealTimeDataCurves(FittingModel.LeftFittingInstrument);
            var rightRealTimeDataCurves = CreateRealTimeDataCurves(FittingModel.RightFittingInstrument);
            if (leftRealTimeDataCurves.SubValues.Count > 0 || rightRealTimeDataCurves.SubValues.Count > 0)
            {
                realTimeDataCurves = CreateViewModel(leftRealTimeDataCurves, rightRealTimeDataCurves, colorPicker);
                InitializeViewModelCalculations(realTimeDataCurves);
            }

            CurveCalculationViewModel streamingTargetCurves = null;
            var leftStreamingTargetCurves = CreateStreamingTargetCurves(FittingModel.LeftFittingInstrument);
            var rightStreamingTargetCurves = CreateStreamingTargetCurves(FittingModel.RightFittingInstrument);
            if (leftStreamingTargetCurves.SubValues.Count > 0 || rightStreamingTargetCurves.SubValues.Count > 0)
            {
                streamingTargetCurves = CreateViewModel(leftStreamingTargetCurves, rightStreamingTargetCurves, colorPicker);
                InitializeViewModelCalculations(streamingTargetCurves);
            }

            // These four groups are always present and always come first; the optional ones follow
            // in a fixed order, so the group order does not depend on which of them exist.
            var curveCalculations = new List<CurveCalculationViewModel> { dynamicCurves, staticCurves, targetCurves, audiogramCurves };

            if (musicTargetCurves != null)
                curveCalculations.Add(musicTargetCurves);
            if (feedbackCancellerCurves != null)
                curveCalculations.Add(feedbackCancellerCurves);

            if (realEarMeasurementTargetMatchCurves != null)
                curveCalculations.Add(realEarMeasurementTargetMatchCurves);
            if (autoFitCurves != null)
                curveCalculations.Add(autoFitCurves);
            if (realTimeDataCurves != null)
                curveCalculations.Add(realTimeDataCurves);
            if (streamingTargetCurves != null)
                curveCalculations.Add(streamingTargetCurves);

            // Assigning the whole list at once replaces every group in one step.
            CurveCalculations = curveCalculations;

            // The ignored-lines list is cleared before the captured state is reapplied, so entries
            // from earlier restores do not affect this one.
            _ignoredLinesInViewState.Clear();
            RestoreViewState(stateBeforeRefresh);
        }

        private Tree<Curve> CreateDynamicModelCurves(IFittingInstrument instrument)
        {
            // The preset index, coupler and level unit are read once and reused by the frequency
            // translation and tinnitus services below.
            var presetIndex = instrument.CurrentPresetIndex;
            var coupler = instrument.ModelAndTargetParameters.Coupler;
            var levelUnit = instrument.ModelAndTargetParameters.LevelUnit;
            // When the level unit is not Db the output spectrums are requested, otherwise the gain
            // spectrums; both are cast to the common base type so the code below handles either.
            var modelCurves = levelUnit != LevelUnit.Db ? (MainstayModelDetailedSpectrums)instrument.GetModelCurves<ModelOutputDetailedSpectrums>(instrument.CurrentPresetIndex.ToMecoModelInputSource()) : instrument.GetModelCurves<ModelGainDetailedSpectrums>(instrument.CurrentPresetIndex.ToMecoModelInputSource());

            var modelCurveCalculation = new Tree<Curve>();
            // The root legend is set only inside this branch; the frequency translation, tinnitus
            // and streaming children below are still added when it is skipped, leaving a root
            // without a Value.
            if (modelCurves?.SoftSpectrum != null)
            {
                var modelingCurves = new List<ISpectrumCalculation>();
                modelingCurves.Add(modelCurves.SoftSpectrumCalculation);
                modelingCurves.Add(modelCurves.ModerateSpectrumCalculation);
                modelingCurves.Add(modelCurves.LoudSpectrumCalculation);
                modelingCurves.Add(modelCurves.MaxOutputSpectrumCalculation);

                modelCurveCalculation.Value = new Curve { LegendText = "Dynamic Model Curves" };

                foreach (var spectrumCalculation in modelingCurves)
                {
                    // Any of the four level calculations can be null and is then skipped, so this
                    // node may have fewer than four children.
                    if (spectrumCalculation != null)
                    {
                        modelCurveCalculation.SubValues.Add(ConvertToGraphCurves(spectrumCalculation));
                    }
                }
            }

            // Reads the frequency translation service through a null-conditional call, so an
            // instrument without a virtual hearing aid simply gets no speech output curve.
            var frequencyTranslationModelingService = instrument.VirtualHearingAid?.GetComponent<IFrequencyTranslationModelingService>();
            if (frequencyTranslationModelingService != null)
            {
                var speechCurve = frequencyTranslationModelingService.GetModeledResponse(presetIndex, coupler, levelUnit);
                modelCurveCalculation.SubValues.Add(CreateGraphCurve(speechCurve, "Frequency Translation Speech Output"));
            }

            var modelTinnitusService = instrument.VirtualHearingAid?.GetComponent<ITinnitusModelingService>();
            if (modelTinnitusService != null)
            {
                // The tinnitus stimulus is wrapped in a SpectrumCalculation so it can be converted
                // like the other spectra.
                var tinnitusCurve = new SpectrumCalculation(modelTinnitusService.GetModeledTinnitusStimulus(presetIndex, coupler), "Tinnitus Response");
                modelCurveCalculation.SubValues.Add(ConvertToGraphCurves(tinnitusCurve));
            }

            // Add curves for streaming mode if meco controls are present
            var mecoControls = instrument.GetMecoControls(MecoModelInputSource.Streaming);
            if (mecoControls != null)
            {
                // This is the same soft, moderate, loud and max-output build as the preset model
                // above, but for the Streaming input source. The streaming node is added even
                // when it has no curves.
                var streamingModelCurves = levelUnit != LevelUnit.Db ? (MainstayModelDetailedSpectrums)instrument.GetModelCurves<ModelOutputDetailedSpectrums>(mecoControls.ModelInputSource) : instrument.GetModelCurves<ModelGainDetailedSpectrums>(mecoControls.ModelInputSource);

                var streamingModelCurveCalculation = new Tree<Curve>();
                if (streamingModelCurves?.SoftSpectrum != null)
                {
                    var streamingModelingCurves = new List<ISpectrumCalculation>();
                    streamingModelingCurves.Add(streamingModelCurves.SoftSpectrumCalculation);
                    streamingModelingCurves.Add(streamingModelCurves.ModerateSpectrumCalculation);
                    streamingModelingCurves.Add(streamingModelCurves.LoudSpectrumCalculation);
                    streamingModelingCurves.Add(streamingModelCurves.MaxOutputSpectrumCalculation);

                    streamingModelCurveCalculation.Value = new Curve { LegendText = "Streaming Dynamic Model Curves" };

                    foreach (var streamingSpectrumCalculation in streamingModelingCurves)
                    {
                        if (streamingSpectrumCalculation != null)
                        {
                            streamingModelCurveCalculation.SubValues.Add(ConvertToGraphCurves(streamingSpectrumCalculation));
                        }
                    }
                }

                // Nested under the dynamic root as its own subtree, so the streaming curves are
                // selected and shown as a separate branch.
                modelCurveCalculation.SubValues.Add(streamingModelCurveCalculation);
            }

            return modelCurveCalculation;
        }
        /// <summary>
        /// The root always has the "Static Model Curves" legend, and an instrument without a
        /// virtual hearing aid returns it with no children.
        /// </summary>
        private Tree<Curve> CreateStaticModelCurves(IFittingInstrument instrument, Tree<Curve> dynamicCurves)
        {
            var staticCurve = new Tree<Curve>
            {
                Value = new Curve { LegendText = "Static Model Curves" }
            };

            if (instrument.VirtualHearingAid == null) return staticCurve;

            foreach (var curve in GetStaticEngineeringCurves(dynamicCurves))
            {
                // Each engineering curve is wrapped in a new tree holding a CloneCurve result
                // instead of the Curve instance that sits in the dynamic tree.
                staticCurve.SubValues.Add(new Tree<Curve>() { Value = SideAwareGraphViewModel.CloneCurve(curve) });
            }

            foreach (var modelCurve in GetStaticSpectrums(instrument))
            {
                // Entries whose GetResult() is null are dropped here, which covers optional
                // spectra the helper methods yield without checking them for null.
                if (modelCurve.GetResult() == null)
                {
                    continue;
                }
                staticCurve.SubValues.Add(ConvertToGraphCurves(modelCurve));
            }

            foreach (var modelCurve in GetAcousticModelingSpectrums(instrument))
            {
                if (modelCurve.GetResult() == null)
                {
                    continue;
                }
                staticCurve.SubValues.Add(ConvertToGraphCurves(modelCurve));
            }

            return staticCurve;
        }
        /// <summary>
        /// Its input is the dynamic tree, whose children are the per-level responses; only their
        /// "Calculate Engineering Model" child trees are searched.
        /// </summary>
        private IEnumerable<Curve> GetStaticEngineeringCurves(Tree<Curve> dynamicCurves)
        {
            // Locate the 'Engineering Model' level response evaluation since this is our static curve
            var curvesSelected = dynamicCurves.SubValues.Select(levelResponseTree => levelResponseTree.SubValues.FirstOrDefault(subCalculationTree => subCalculationTree.Value.LegendText == "Calculate Engineering Model")).Where(tree => tree != null);

            // flatten the curves and only exclude ones with the same name and type that have symbols, this is 1 - all curves show up, 2 - only symbols
            List<Curve> rawCurvesSelected = new List<Curve>();
            List<Curve> distinctEngineeringCurves = new List<Curve>();

            foreach (var subTree in curvesSelected)
            {
                foreach (var subSubTree in subTree.SubValues)
                {
                    rawCurvesSelected.Add(subSubTree.Value);
                }
            }

            foreach (var rawCurve in rawCurvesSelected)
            {
                foreach (var checkCurve in rawCurvesSelected)
                {
                    // A curve is kept only if it has symbols and some other instance in the
                    // flattened list compares equal to it; the distinct list then holds one entry
                    // per legend text.
                    if (rawCurve != checkCurve && AreCurvesEqual(rawCurve, checkCurve) && rawCurve.Symbols.Count > 0)
                    {
                        // Worked example: if the soft and moderate responses both contain equal
                        // curves with symbols named "Receiver", both pass the test, but only the
                        // first is added because the second shares its legend text.
                        if (distinctEngineeringCurves.All(curve => curve.LegendText != rawCurve.LegendText))
                            distinctEngineeringCurves.Add(rawCurve);
                    }
                }
            }

            return distinctEngineeringCurves;
        }
        /// <summary>
        /// An iterator: nothing runs until CreateStaticModelCurves enumerates it, and enumeration
        /// stops at once when there is no virtual hearing aid.
        /// </summary>
        private IEnumerable<SpectrumCalculation> GetStaticSpectrums(IFittingInstrument instrument)
        {
            var virtualHearingAid = instrument.VirtualHearingAid;

            if (virtualHearingAid == null) yield break;

            var electroAcousticModel = virtualHearingAid.ElectroAcousticModel;
            var modelInputMicrophoneData = electroAcousticModel.GetComponent<IModelInputMicrophoneData>();
            yield return new SpectrumCalculation(modelInputMicrophoneData.MicrophoneSensitivity, "Microphone Sensitivity");
            // The microphone sensitivity's frequency definition is reused as the grid for the
            // scalar pre-amplifier and decimation values below.
            var outputSpectrumDefinition = modelInputMicrophoneData.MicrophoneSensitivity.Definition;

            var modelInputCircuitData = electroAcousticModel.GetComponent<IModelInputCircuitData>();
            yield return new SpectrumCalculation(modelInputCircuitData.CircuitInputResponse, "Circuit Input");
            yield return new SpectrumCalculation(modelInputCircuitData.CircuitOutputResponse, "Circuit Output");

            // The single pre-amplifier gain value is repeated once per frequency of that
            // definition, so it plots as a flat line; a 100-point definition gives 100 equal
            // values.
            var preAmplifierGain = new Spectrum(Enumerable.Repeat(modelInputCircuitData.PreAmplifierGain, outputSpectrumDefinition.Count), outputSpectrumDefinition);
            yield return new SpectrumCalculation(preAmplifierGain, "Pre Amplifier Gain");
            var decimationFilter = new Spectrum(Enumerable.Repeat(modelInputCircuitData.DecimationFilter, outputSpectrumDefinition.Count), outputSpectrumDefinition);
            yield return new SpectrumCalculation(decimationFilter, "Decimation Filter");

            var modelInputReceiverData = electroAcousticModel.GetComponent<IModelInputReceiverData>();
            yield return new SpectrumCalculation(modelInputReceiverData.ReceiverSensitivity, "Receiver Sensitivity");
            yield return new SpectrumCalculation(modelInputReceiverData.SystemSaturation, "System Saturation");
            // Hear Clear 2, OCL plus saturation and the plumbing item are yielded only when
            // present.
            if (modelInputReceiverData.HearClear2Response != null)
            {
                yield return new SpectrumCalculation(modelInputReceiverData.HearClear2Response, "Hear Clear 2");
            }
            // The extra saturation curve appears only when the receiver data component also
            // implements the OCL plus saturation interface.
            if (modelInputReceiverData is IModelInputOclPlusSystemSaturation modelInputOclPlusReceiverData)
            {
                yield return new SpectrumCalculation(modelInputOclPlusReceiverData.SystemSaturationOclPlus, "System Saturation Plus");
            }

            var modelInputAcousticPlumbingData = electroAcousticModel.GetComponent<IModelInputAcousticPlumbingData>();
            if (modelInputAcousticPlumbingData.AcousticPlumbingItemGain != null)
            {
                yield return new SpectrumCalculation(modelInputAcousticPlumbingData.AcousticPlumbingItemGain, "Acoustic Plumbing Item");
            }
        }
        /// <summary>
        /// An iterator that yields the acoustic conversion spectra for the current preset's fitting
        /// formula; the conversion service calls use the Broadband100 definition.
        /// </summary>
        private IEnumerable<SpectrumCalculation> GetAcousticModelingSpectrums(IFittingInstrument instrument)
        {
            var virtualHearingAid = instrument.VirtualHearingAid;

            if (virtualHearingAid == null) yield break;

            var fittingConfigurationFeature = virtualHearingAid.GetComponent<IFittingConfigurationFeature>();

            var fittingFormulaName = fittingConfigurationFeature.GetFittingFormulaForPreset(instrument.CurrentPresetIndex);

            var fittingFormulaOptions = virtualHearingAid.GetComponent<IFittingFormulaOptions>();
            var acousticOptionsFeature = virtualHearingAid.GetComponent<IAcousticOptionsFeature>();

            var definition = SpectrumDefinition.Broadband100;
            var acousticViewConversionService = virtualHearingAid.GetComponent<IAcousticViewConversionService>();

            var amoV2SubFeature = virtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>()?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;
            var virtualHearingAidCreationData = virtualHearingAid.VirtualHearingAidCreationData;
            var acousticViewConversionDataProvider = virtualHearingAidCreationData.RepositoryContainer.GetRepository<IAcousticViewConversionDataProvider>();
            // The fit depth position can be null when no fit depth is set, and it is passed on as
            // null to the location effect and residual cavity calls.
            var fitDepth = instrument.VirtualHearingAid.GetComponent<IAcousticOptionsFeature>().FitDepth?.Position;
            var speechMapLocationEffect = acousticViewConversionDataProvider.GetMicrophoneLocationEffect(fitDepth, virtualHearingAid.HearingAidConfiguration);
            if (speechMapLocationEffect != null)
            {
                yield return new SpectrumCalculation(speechMapLocationEffect, "Microphone Location Effect");
            }

            var ventIn = acousticViewConversionService.GetVentIn(definition);
            if (ventIn != null)
            {
                yield return new SpectrumCalculation(ventIn, "Vent In");
            }

            var ventOut = acousticViewConversionService.GetVentOut(definition);
            if (ventOut != null)
            {
                yield return new SpectrumCalculation(ventOut, "Vent Out");
            }
            // Unless the V2 optimization sub-feature is present, TALNOMEX-based modeling counts as
            // disabled and its version and index default to 0.
            var residualCavityCorrection = acousticViewConversionDataProvider.GetResidualCavityCorrection(fitDepth, acousticOptionsFeature.BteConnector.GetBteConnector(), acousticOptionsFeature.RicReceiverType.GetRicReceiverType(), virtualHearingAid.HearingAidConfiguration, amoV2SubFeature?.IsTalnomexBasedAcousticModelingEnabled == true, amoV2SubFeature?.TalnomexBasedAcousticModelingVersionNumber ?? 0, amoV2SubFeature?.TalnomexBasedAcousticModelingIndex ?? 0);
            if (residualCavityCorrection != null)
            {
                yield return new SpectrumCalculation(residualCavityCorrection, "Residual Cavity Correction");
            }

            var realEarCouplerDifferenceInsert = acousticViewConversionService.GetInsertRealEarCouplerDifference(definition, fittingFormulaName);
            if (realEarCouplerDifferenceInsert != null)
            {
                yield return new SpectrumCalculation(realEarCouplerDifferenceInsert, "Real Ear Coupler Difference (Insert)");
            }

            var fittingInstrument = instrument;
            var isMeasuredRealEars = fittingInstrument.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActive;

            // These options apply only with the Dslio5Rule formula and a non-average unaided gain
            // or coupler difference type; either one causes the matching average curves to be
            // shown.
            var hasSomeEAREGOption = fittingFormulaName == FittingFormulaName.Dslio5Rule && fittingFormulaOptions?.RealEarUnaidedGainType != RealEarUnaidedGainType.Average;
            var hasSomeREADCoption = fittingFormulaName == FittingFormulaName.Dslio5Rule && fittingFormulaOptions?.RealEarCouplerDifferenceType != RealEarCouplerDifferenceType.Average;

            // The measured model error comes from the auto real-ear measurement manager and is
            // yielded only while a measured real ear is active.
            if (isMeasuredRealEars)
            {
                var measuredModelError = fittingInstrument.AutoRealEarMeasurementDataManager.MeasuredModelError;
                yield return new SpectrumCalculation(measuredModelError, "Measured Model Error");
            }

            var realEarCouplerDifferenceForHearingAid = acousticViewConversionService.GetRealEarCouplerDifferenceForHearingAid(definition, fittingFormulaName);
            if (realEarCouplerDifferenceForHearingAid != null)
            {
                yield return new SpectrumCalculation(realEarCouplerDifferenceForHearingAid, "Real Ear Coupler Difference (Hearing Aid)");
            }

            // The averages are yielded next to the individual values only when they differ from
            // them, that is with measured real ears or a non-average coupler difference option.
            if (isMeasuredRealEars || hasSomeREADCoption)
            {
                var averageRealEarCouplerDifferenceInsert = acousticViewConversionService.GetAverageInsertRealEarCouplerDifference(definition, fittingFormulaName);
                yield return new SpectrumCalculation(averageRealEarCouplerDifferenceInsert, "Average Real Ear Coupler Difference (Insert)");

                var averageRealEarCouplerDifferenceForHearingAid = acousticViewConversionService.GetAverageRealEarCouplerDifferenceForHearingAid(definition, fittingFormulaName);
                yield return new SpectrumCalculation(averageRealEarCouplerDifferenceForHearingAid, "Average Real Ear Coupler Difference (Hearing Aid)");
            }

            var realEarUnaidedGain = acousticViewConversionService.GetRealEarUnaidedGain(definition, fittingFormulaName);
            // The unaided gain is yielded without a null check; CreateStaticModelCurves drops it
            // if its result is null.
            yield return new SpectrumCalculation(realEarUnaidedGain, "Real Ear Unaided Gain");

            if (isMeasuredRealEars || hasSomeEAREGOption)
            {
                var averageRealEarUnaidedGain = acousticViewConversionService.GetAverageRealEarUnaidedGain(definition, fittingFormulaName);
                yield return new SpectrumCalculation(averageRealEarUnaidedGain, "Average Real Ear Unaided Gain");
            }

            var frequencyTranslationModelingService = virtualHearingAid?.GetComponent<IFrequencyTranslationModelingService>();
            if (frequencyTranslationModelingService != null)
            {
                var speechInput = frequencyTranslationModelingService.GetHighFrequencySpeechInputSpectrum();
                yield return new SpectrumCalculation(speechInput, "Frequency Translation Speech Input");
            }
        }

        private Tree<Curve> CreateTargetCurves(IFittingInstrument instrument)
        {
            // The input source is derived from the current preset, so the target follows the
            // preset that is being shown.
            var inputSource = instrument.CurrentPresetIndex.ToMecoModelInputSource();
            return CreateTargetCurvesInternal(inputSource, instrument, "Target Curves");
        }

        private Tree<Curve> CreateMusicTargetCurves(IFittingInstrument instrument)
        {
            var inputSource = instrument.CurrentPresetIndex.ToMecoModelInputSource();
            // Same as CreateTargetCurves but with the Music formula passed as an override for
            // target generation.
            return CreateTargetCurvesInternal(inputSource, instrument, "Music Target Curves", FittingFormulaName.Music);
        }

        private Tree<Curve> CreateStreamingTargetCurves(IFittingInstrument instrument)
        {
            // Uses the Streaming source regardless of the current preset; inside the shared
            // builder this also selects the Streaming environment.
            var inputSource = MecoModelInputSource.Streaming;
            return CreateTargetCurvesInternal(inputSource, instrument, "Streaming Target Curves");
        }

        /// <summary>
        /// Returns an empty tree with no Value when the target generation service or the target is
        /// missing, and the caller then skips that side.
        /// </summary>
        private Tree<Curve> CreateTargetCurvesInternal(MecoModelInputSource inputSource, IFittingInstrument instrument, string legendText, FittingFormulaName fittingFormulaOverride = null)
        {
            var targetGenerationService = instrument?.VirtualHearingAid?.GetComponent<ITargetGenerationService>();
            var target = instrument.GetTarget(inputSource, fittingFormulaOverride);
            var targetCurveCalculation = new Tree<Curve>();
            if (targetGenerationService != null && target != null)
            {
                // A source without its own preset index falls back to the instrument's StarNormal
                // preset index.
                var presetIndex = inputSource.ToOptionalPresetIndex() ?? instrument.VirtualHearingAid.GetStarNormalPresetIndex();
                var environment = inputSource == MecoModelInputSource.Streaming ? EnvironmentName.Streaming : null;
                var coupler = instrument.ModelAndTargetParameters.Coupler;
                var inputStimulus = instrument.ModelAndTargetParameters.InputStimulus;
                var levelUnit = instrument.ModelAndTargetParameters.LevelUnit;

                var modelingResponseService = instrument.VirtualHearingAid.GetComponent<IModelingResponseService>();
                // Each input level is checked against the source through the modeling response
                // service before it is used for target generation.
                var softLevel = modelingResponseService.GetValidInputLevel(instrument.ModelAndTargetParameters.SoftInputLevel, inputSource);
                var moderateLevel = modelingResponseService.GetValidInputLevel(instrument.ModelAndTargetParameters.AverageInputLevel, inputSource);
                var loudLevel = modelingResponseService.GetValidInputLevel(instrument.ModelAndTargetParameters.LoudInputLevel, inputSource);

                var detailedService = targetGenerationService as IDetailedTargetGenerationService;
                var targetCalculations = GetTargetCalculations(target).ToArray();
                // Four target calculations means the target has a Max entry, so a fourth input
                // level of 200 is requested and the Max category is added to the loop.
                bool isMaxCalculations = targetCalculations.Length == 4;
                var targetDetails = detailedService.GenerateDetailedTarget(presetIndex, (isMaxCalculations ? new[] { softLevel, moderateLevel, loudLevel, 200 } : new[] { softLevel, moderateLevel, loudLevel }), coupler, levelUnit, inputStimulus, null, fittingFormulaOverride, environment);
                targetCurveCalculation.Value = new Curve { LegendText = legendText };
                var inputLevelCategories = new List<InputLevelCategory>() { InputLevelCategory.Soft, InputLevelCategory.Moderate, InputLevelCategory.Loud };
                if (isMaxCalculations) { 
                    inputLevelCategories.Add(InputLevelCategory.Max);
                }
                int calculationArrayInt = 0;
                // The categories and the calculations share the order soft, moderate, loud, max,
                // so calculationArrayInt indexes the matching fallback: 0 for soft, 1 for
                // moderate, 2 for loud and 3 for max.
                foreach(var inputLevelCategory in inputLevelCategories)
                {
                    // The detailed target is preferred when it has sub-calculations for the
                    // category; otherwise the plain target calculation at the same position is
                    // shown.
                    if (targetDetails.TargetDetails.ContainsKey(inputLevelCategory) && targetDetails.TargetDetails[inputLevelCategory].SubCalculations.Count > 0)
                    {
                        targetCurveCalculation.SubValues.Add(ConvertToGraphCurves(targetDetails.TargetDetails[inputLevelCategory]));
                    }
                    else
                    {
                        targetCurveCalculation.SubValues.Add(ConvertToGraphCurves(targetCalculations[calculationArrayInt]));
                    }
                    calculationArrayInt++;
                }
            }

            return targetCurveCalculation;
        }
        /// <summary>
        /// The yield order must match the category list in CreateTargetCurvesInternal, because that
        /// method indexes this result by position.
        /// </summary>
        private IEnumerable<SpectrumCalculation> GetTargetCalculations(ITarget target)
        {
            yield return target.SoftTargetCalculation();
            yield return target.ModerateTargetCalculation();
            yield return target.LoudTargetCalculation();
            if (target.ContainsKey(InputLevelCategory.Max))
            {
                yield return target.MaxTargetCalculation();
            }
        }

        private Tree<Curve> CreateAudiogramCurves(IFittingInstrument instrument)
        {
            // The root Value is set inside the loop, so when no calculation is yielded the root
            // keeps a null Value.
            var audiogramCurveCalculation = new Tree<Curve>();
            foreach (var spectrumCalculation in GetAudiogramCalculations(instrument))
            {
                audiogramCurveCalculation.Value = new Curve { LegendText = "Audiogram Curves" };
                if (spectrumCalculation.GetResult() != null)
                {
                    audiogramCurveCalculation.SubValues.Add(ConvertToGraphCurves(spectrumCalculation));
                }
            }

            return audiogramCurveCalculation;
        }
        private IEnumerable<SpectrumCalculation> GetAudiogramCalculations(IFittingInstrument instrument)
        {
            // Without a target there are no audiogram curves at all, even if the audiogram itself
            // has thresholds.
            if (instrument.Target == null) yield break;

            var targetGenerationService = instrument.VirtualHearingAid.GetComponent<ITargetGenerationService>();

            // The SPL thresholds are computed for the current coupler; a missing service or result
            // skips this curve.
            var thresholds = targetGenerationService?.GetSplThresholds(instrument.ModelAndTargetParameters.Coupler);
            if (thresholds != null)
            {
                yield return new SpectrumCalculation(thresholds, "Audiometric thresholds");
            }

            var audiogram = instrument.Audiogram.AirConductionThresholds;
            if (audiogram != null)
            {
                var validFrequenciesOnly = new SortedList<int, double>();
                foreach (var point in audiogram.ToSortedList())
                {
                    // Negative threshold values are dropped; for example, 250 Hz at 20, 500 Hz at
                    // -5 and 1000 Hz at 30 leave only 250 and 1000 Hz.
                    if (point.Value >= 0)
                    {
                        validFrequenciesOnly.Add(point.Key, point.Value);
                    }
                }

                // The sorted keys become the frequency definition, so the remaining points are
                // plotted in ascending frequency.
                var thresholdsInDbHL = new Spectrum(validFrequenciesOnly.Values, new SpectrumDefinition(validFrequenciesOnly.Keys));
                yield return new SpectrumCalculation(thresholdsInDbHL, "Audiometric thresholds (dB HL)");
            }
        }
        private Tree<Curve> CreateFeedbackCancellerCurves(IFittingInstrument instrument)
        {
            // The root legend is always set, so RefreshCurves decides on the child count whether
            // this group is shown.
            var feedbackCancellerCurveCalculations = new Tree<Curve> { Value = new Curve { LegendText = "Feedback Cancellation Curves" } };

            if (instrument.VirtualHearingAid == null) return feedbackCancellerCurveCalculations;

            var feedbackCanceller = instrument.VirtualHearingAid.GetComponent<IFeedbackCancellationInitializationSetter>();
            // The modeled 2cc feedback path is added only when the digital omni-off path exists,
            // and after it.
            if (feedbackCanceller?.FbcOffOmni120PointSpectrum != null)
            {
                var originalOmniOffFeedbackPathDigital = new SpectrumCalculation(feedbackCanceller.FbcOffOmni120PointSpectrum, "Original Omni Off Feedback Path (Digital)");
                feedbackCancellerCurveCalculations.SubValues.Add(ConvertToGraphCurves(originalOmniOffFeedbackPathDigital));

                var talnomexBasedAcousticModelingService = instrument.VirtualHearingAid.GetComponent<ITalnomexBasedAcousticModelingService>();
                if (talnomexBasedAcousticModelingService?.AcousticMeasuredFeedbackPath != null)
                {
                    var originalOmniOffFeedbackPath2ccModeled = new SpectrumCalculation(talnomexBasedAcousticModelingService.AcousticMeasuredFeedbackPath, "Original Omni Off Feedback Path (Modeled 2cc)");
                    feedbackCancellerCurveCalculations.SubValues.Add(ConvertToGraphCurves(originalOmniOffFeedbackPath2ccModeled));
                }
            }

            // Max stable gain calculations are added after the feedback paths, and any whose
            // result is null are skipped.
            foreach (var spectrumCalculation in instrument.MaxStableGainDataProvider.GetNamedMaxStableGainSpectrumCalculations())
            {
                if (spectrumCalculation.GetResult() != null)
                {
                    feedbackCancellerCurveCalculations.SubValues.Add(ConvertToGraphCurves((spectrumCalculation)));
                }
            }

            return feedbackCancellerCurveCalculations;
        }

        private Tree<Curve> CreateREMTargetMatchCurves(IFittingInstrument instrument)
        {
            var remTargetMatchCurveCalculations = new Tree<Curve>() { Value = new Curve { LegendText = "REM Target Match Curves" } };

            // Each entry's key is used as the curve legend and its value as the spectrum.
            foreach (var spectrumCalculation in instrument.AutoRealEarMeasurementDataManager.GetAutoRealEarMeasurementDataForTechnicalToolbox())
            {
                remTargetMatchCurveCalculations.SubValues.Add(CreateGraphCurve(spectrumCalculation.Value, spectrumCalculation.Key));
            }

            return remTargetMatchCurveCalculations;
        }

        private Tree<Curve> CreateAutoFitCurves(IFittingInstrument instrument)
        {
            // The root legend is always set; children are added only for data that is present, so
            // RefreshCurves can hide an empty group by its child count.
            var autoFitCurveCalculations = new Tree<Curve>() { Value = new Curve { LegendText = "AutoFit Curves" } };

            var inwardFaceImpulseResponse = instrument.VirtualHearingAid?.GetComponent<IAcousticModelOptimizationV3Service>()?.InwardFacingMicImpulseResponse;
            // Both lookups use null-conditional access, so a missing receiver change manager or
            // receiver simply skips this curve.
            var residentIdReceiverResponse = instrument.ReceiverChangeSideManager?.ResistiveIDReceiver?.ReceiverSensitivity;

            if (inwardFaceImpulseResponse != null)
            {
                autoFitCurveCalculations.SubValues.Add(ConvertToGraphCurves((new SpectrumCalculation(inwardFaceImpulseResponse, "Inward-Facing Mic Impulse Response"))));
            }

            if (residentIdReceiverResponse != null)
            {
                autoFitCurveCalculations.SubValues.Add(ConvertToGraphCurves((new SpectrumCalculation(residentIdReceiverResponse, "Device-Specific Receiver Sensitivity (dB re 1Pa/V)"))));
            }

            var measuredRealEarDataFeature = instrument.VirtualHearingAid?.GetComponent<IMeasuredRealEarDataFeature>();
            var acousticModelOptimization = measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV3SubFeature;
            // The three AutoFit curves are added only when the V3 optimization sub-feature reports
            // AutoFit data in use.
            if (acousticModelOptimization?.IsAutoFitDataInUse == true)
            {
                // The coupler difference for the hearing aid is the sum of the insert coupler
                // difference, the vent-out correction and the residual cavity correction.
                var amoDifferenceInserts = measuredRealEarDataFeature.RealEarCouplerDifferenceInsert + measuredRealEarDataFeature.VentOutCorrection + measuredRealEarDataFeature.ResidualCavityCorrection;
                autoFitCurveCalculations.SubValues.Add(ConvertToGraphCurves(new SpectrumCalculation(amoDifferenceInserts, "Real Ear Coupler Difference Hearing Aid (AutoFit)")));
                autoFitCurveCalculations.SubValues.Add(ConvertToGraphCurves(new SpectrumCalculation(measuredRealEarDataFeature.VentOutCorrection, "Vent Out (AutoFit)")));
                autoFitCurveCalculations.SubValues.Add(ConvertToGraphCurves(new SpectrumCalculation(measuredRealEarDataFeature.VentInCorrection, "Vent In (AutoFit)")));
            }

            return autoFitCurveCalculations;
        }

        private Tree<Curve> CreateRealTimeDataCurves(IFittingInstrument instrument)
        {
            // The root gets a legend only once capture data exists, so with no data manager or
            // collection the tree has no Value and no children.
            var realTimeCurveCalculations = new Tree<Curve>();

            var rtCompositeDataCollection = FittingModel?.FittingDataManager?.RealTimeCaptureManager?.CompositeDataCollection;
            if (rtCompositeDataCollection == null)
            {
                return realTimeCurveCalculations;
            }
            realTimeCurveCalculations.Value = new Curve { LegendText = "Speech Mapping Curves" };

            var singleSide = instrument.Side;

            // One curve is built per capture entry, each using this instrument's side.
            foreach (
                var speechMapping in
                    rtCompositeDataCollection.Select(x => x.GetRealTimeCaptureData(singleSide)).ToList()
                )
            {
                var type = speechMapping.CurrentRealTimeDataType;
                // The X data points are converted to integer frequencies with the invariant
                // culture to form the spectrum definition.
                var spectrumDefinition = new SpectrumDefinition(speechMapping.XDataPoints.Select(x => Convert.ToInt32(x, System.Globalization.CultureInfo.InvariantCulture)));
                var speechLabel = type == RealTimeDataType.InputAndGain ? "Input + Gain" : speechMapping.CurrentRealTimeDataType.ToString();
                // Input-and-gain entries plot the second Y series and label it "Input + Gain";
                // every other type plots the first series and labels it with the type name.
                var ydataIndex = type == RealTimeDataType.InputAndGain ? 1 : 0;
                var speechDataPoints = speechMapping.GetYDataPoints(ydataIndex);
                // The average is the main calculation, and the minimum and maximum are tracked
                // under it when present; a legend looks like "<label> - Average Input + Gain".
                var calculation = new SpectrumCalculation(new Spectrum(speechDataPoints.YAveragePoints, spectrumDefinition), speechMapping.Label + " - Average " + speechLabel);
                if (speechDataPoints.YMinimumPoints != null)
                {
                    var minSpectrum = new Spectrum(speechDataPoints.YMinimumPoints, spectrumDefinition);
                    calculation.TrackCalculation(minSpectrum, speechMapping.Label + " - Minimum " + speechLabel);
                }
                if (speechDataPoints.YMaximumPoints != null)
                {
                    var maxSpectrum = new Spectrum(speechDataPoints.YMaximumPoints, spectrumDefinition);
                    calculation.TrackCalculation(maxSpectrum, speechMapping.Label + " - Maximum " + speechLabel);
                }
                // Add in the Input curve
                if (type == RealTimeDataType.InputAndGain)
                {
                    // For input-and-gain data the first Y series holds the input, which is built
                    // the same way and tracked as a nested calculation under the gain curve.
                    var speechInputPoints = speechMapping.GetYDataPoints(0);
                    var inputCalculation = new SpectrumCalculation(new Spectrum(speechInputPoints.YAveragePoints, spectrumDefinition), speechMapping.Label + " - Average Input");
                    if (speechInputPoints.YMinimumPoints != null)
                    {
                        var minSpectrum = new Spectrum(speechInputPoints.YMinimumPoints, spectrumDefinition);
                        inputCalculation.TrackCalculation(minSpectrum, speechMapping.Label + " - Minimum Input");
                    }
                    if (speechInputPoints.YMaximumPoints != null)
                    {
                        var maxSpectum = new Spectrum(speechInputPoints.YMaximumPoints, spectrumDefinition);
                        inputCalculation.TrackCalculation(maxSpectum, speechMapping.Label + " - Maximum Input");
                    }
                    calculation.TrackCalculation(inputCalculation);
                }
                realTimeCurveCalculations.SubValues.Add(ConvertToGraphCurves(calculation));
            }
            return realTimeCurveCalculations;
        }

        protected override void Dispose(bool disposing)
        {
            // Runs only when disposing and the model is set: the RMS subscription is removed
            // first, then the view state is saved.
            if (disposing && FittingModel != null)
            {
                UnbindFromFitting();

                try
                {
                    // The current view state overwrites the settings file; a write failure is
                    // logged at Info level and does not stop disposal.
                    File.WriteAllText(SettingsFile, CaptureViewState());
                }
                catch (Exception e)
                {
                    BasicLogManager.GetLogger(GetType()).Info("Unable to save Tech Toolbox Modeling Data settings", e);
                }
            }
        }
    }
}
