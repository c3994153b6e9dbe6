using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.EAModel;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// NonShared gives each import its own instance, so each side's graph keeps its own
    /// subscriptions and curve state.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class FrequencyTranslationCurveViewModel : BinauralFittingViewModel
    {
        private readonly DelegateCommand _ftScrollCommand;                         // Command to update the Ft scroll offset

        private Dictionary<int, bool> _ftEnabledMemories;                       // FT enabled state for each memory
        private bool? _isVisibleOverride;                                       // Override value for determining if data is visible on the graph
        private double _ftScrollOffset;                                            // FT scroll offset value
        private SortedList<int, double> _modeledSCurve;                            // Modeled S curve
        private SortedList<int, double> _inputSCurve;                              // Input S curve
        private double _splittingFrequency;                                        // Splitting frequency for current memory
        private double _targetRectangleLeft;                                       // Left value used for target bar graph graphic
        private double _targetRectangleWidth;                                      // Width value used for target bar graph graphic
        private bool _isInputSCurveVisible;                                        // Whether the data is visible on the graph

        /// <summary>
        /// Constructor.
        /// </summary>
        [ImportingConstructor]
        public FrequencyTranslationCurveViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
            // Non-double parameters are ignored. Setting the other graph's offset directly, not
            // through its command, keeps the two graphs from echoing the update back and forth.
            _ftScrollCommand = new DelegateCommand(o =>
            {
                if (o is double)
                {
                    var scrollOffset = (double)o;
                    FTScrollOffset = scrollOffset;

                    // Also update other tab if dual graph is enabled
                    if (FittingGraphViewModel.OtherGraphViewModel != null)
                    {
                        FittingGraphViewModel.OtherGraphViewModel.FrequencyTranslationCurves.FTScrollOffset = scrollOffset;
                    }
                }
            });
        }

        /// <summary>
        /// The side of this fitting graph.
        /// </summary>
        [Import]
        public ProFit.Framework.Components.FittingSide Side { get; set; }

        /// <summary>
        /// The fitting graph view model
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; internal set; }

        /// <summary>
        /// The fitting instrument
        /// </summary>
        public IFittingInstrument FittingInstrument
        {
            // Side is set by MEF property import after the constructor runs, so this must not be
            // read from the constructor.
            get { return Instruments[Side]; }
        }

        /// <summary>
        /// Helper property that gets the Frequency Translation feature
        /// </summary>
        private IFrequencyTranslationFeature FrequencyTranslationFeature
        {
            get
            {
                var virtualHearingAid = FittingInstrument.VirtualHearingAid;
                return virtualHearingAid?.GetComponent<IFrequencyTranslationFeature>();
            }
        }

        /// <summary>
        /// Helper property that gets the Frequency Translation Modeling service
        /// </summary>
        private IFrequencyTranslationModelingService FrequencyTranslationModelingService
        {
            get
            {
                var virtualHearingAid = FittingInstrument.VirtualHearingAid;
                return virtualHearingAid?.GetComponent<IFrequencyTranslationModelingService>();
            }
        }

        /// <summary>
        /// Gets the relevant presets based on cloud features.
        /// </summary>
        private IReadOnlyCollection<int> RelevantPresets
        {
            // Both SetActive and SetInactive filter on this set, so it must stay the same between
            // them or some handlers are never removed.
            get => FittingInstrument.VirtualHearingAid.SupportsCloudFeatures() ? FittingInstrument.VirtualHearingAid.PresetConfiguration.ProductPresets : FittingInstrument.VirtualHearingAid.PresetConfiguration.FittingPresets;
        }

        #region Overrides

        /// <summary>
        /// Handlers are added here and removed in SetInactive; activating twice without
        /// deactivating in between would attach each handler twice and refresh twice per change.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;

            // Subscribe to Frequency Translation settings changed event
            if (FrequencyTranslationFeature != null)
            {
                // Only presets in RelevantPresets are watched, matching the keys that
                // RefreshModeledSCurve puts in _ftEnabledMemories.
                foreach (var featurePreset in FrequencyTranslationFeature.FeaturePresets.Where(preset => RelevantPresets.Contains(preset.PresetIndex)))
                {
                    featurePreset.FrequencyTranslationBandwidth.PositionChanged += FrequencyTranslationDataChanged;
                    featurePreset.FrequencyTranslationGain.PositionChanged += FrequencyTranslationDataChanged;
                    featurePreset.IsFrequencyTranslationEnabled.PositionChanged += FrequencyTranslationDataChanged;
                }
            }

            // The curves are built on activation so the graph does not show stale data from before
            // it was inactive.
            RefreshModeledSCurve();
        }

        protected override void SetInactive()
        {
            // Unsubscribing happens before base.SetInactive, the reverse of SetActive, so teardown
            // mirrors setup.
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;

            // Unsubscribe from Frequency Translation settings changed event
            if (FrequencyTranslationFeature != null)
            {
                foreach (var featurePreset in FrequencyTranslationFeature.FeaturePresets.Where(preset => RelevantPresets.Contains(preset.PresetIndex)))
                {
                    featurePreset.FrequencyTranslationBandwidth.PositionChanged -= FrequencyTranslationDataChanged;
                    featurePreset.FrequencyTranslationGain.PositionChanged -= FrequencyTranslationDataChanged;
                    featurePreset.IsFrequencyTranslationEnabled.PositionChanged -= FrequencyTranslationDataChanged;
                }
            }

            base.SetInactive();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Called when the visibility of the graph has changed.
        /// </summary>
        public void GraphVisibilityChanged()
        {
            RefreshModeledSCurve();
        }

        /// <summary>
        /// Sets the visibility of the data on the graph.
        /// </summary>
        /// <param name="isVisible">Value to set the visible state of the data</param>
        public void SetVisibility(bool isVisible)
        {
            // Once set, the override replaces the per-memory flags in both enabled properties
            // until the view model is discarded; there is no reset to null.
            _isVisibleOverride = isVisible;
            OnPropertyChanged("IsFrequencyTranslationEnabled");
            OnPropertyChanged("IsFrequencyTranslationEnabledForAnyMemory");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The command to update the Ft scroll offset
        /// </summary>
        public ICommand FTScrollCommand => _ftScrollCommand;

        /// <summary>
        /// FT scroll offset value
        /// </summary>
        public double FTScrollOffset
        {
            get { return _ftScrollOffset; }
            set { SetProperty(ref _ftScrollOffset, value); }
        }

        /// <summary>
        /// Modeled S curve source
        /// </summary>
        public SortedList<int, double> ModeledSCurve
        {
            get { return _modeledSCurve; }
            private set { SetProperty(ref _modeledSCurve, value); }
        }

        /// <summary>
        /// Input S curve source
        /// </summary>
        public SortedList<int, double> InputSCurve
        {
            get { return _inputSCurve; }
            private set { SetProperty(ref _inputSCurve, value); }
        }

        /// <summary>
        /// Splitting frequency for current memory
        /// </summary>
        public double SplittingFrequency
        {
            get { return _splittingFrequency; }
            set { SetProperty(ref _splittingFrequency, value); }
        }

        /// <summary>
        /// Left value used for target bar graph graphic
        /// </summary>
        public double TargetRectangleLeft
        {
            get { return _targetRectangleLeft; }
            set { SetProperty(ref _targetRectangleLeft, value); }
        }

        /// <summary>
        /// Width value used for target bar graph graphic
        /// </summary>
        public double TargetRectangleWidth
        {
            get { return _targetRectangleWidth; }
            set { SetProperty(ref _targetRectangleWidth, value); }
        }

        /// <summary>
        /// Property indicating whether the modeled SCurve should be visible
        /// </summary>
        public bool IsModeledSCurveVisible => IsFrequencyTranslationSupported;

        /// <summary>
        /// Property indicating whether the input SCurve should be visible
        /// </summary>
        public bool IsInputSCurveVisible
        {
            get { return IsFrequencyTranslationSupported && _isInputSCurveVisible; }
            set { SetProperty(ref _isInputSCurveVisible, value); }
        }

        /// <summary>
        /// Property indicating whether Frequency Translation is supported.
        /// </summary>
        public bool IsFrequencyTranslationSupported => FrequencyTranslationFeature != null;

        /// <summary>
        /// Property indicating whether Frequency Translation is enabled for the currently active Frequency Translation preset
        /// </summary>
        public bool IsFrequencyTranslationEnabled
        {
            get
            {
                if (FittingGraphViewModel == null)
                    return false;

                // No active preset, for example when the model input is not a memory, reads as
                // disabled.
                int? activePresetId = FittingGraphViewModel.GetModelInputSource().ToOptionalPresetIndex();

                if (!activePresetId.HasValue)
                {
                    return false;
                }

                if (_ftEnabledMemories?.ContainsKey(activePresetId.Value) == true)
                {
                    // The override applies only for a memory that is in the dictionary; an unknown
                    // memory stays false even when the override is true.
                    return _isVisibleOverride ?? _ftEnabledMemories[activePresetId.Value];
                }

                return false;
            }
        }

        /// <summary>
        /// Property indicating whether Frequency Translation is enabled for any Frequency Translation preset
        /// </summary>
        public bool IsFrequencyTranslationEnabledForAnyMemory => _ftEnabledMemories != null && (_isVisibleOverride ?? _ftEnabledMemories.Values.Any(b => b));

        /// <summary>
        /// List of flags indicating whether Frequency Translation is enabled for each memory
        /// </summary>
        public List<bool> FrequencyTranslationEnabledMemories => _ftEnabledMemories?.Values.ToList() ?? new List<bool>(new bool[100]);

        /// <summary>
        /// Current Frequency Translation threshold for this virtual hearing aid
        /// </summary>
        public double FrequencyTranslationThreshold => FrequencyTranslationModelingService?.IgnoreThisDspFrequencyAndAbove ?? 0;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Callback handler for when fitting data is changed
        /// </summary>
        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (e.ModelChanged || e.CurrentPresetChanged)
            {
                RefreshModeledSCurve();
            }
        }

        /// <summary>
        /// Callback handler for when any of the Frequency Translation Adjustments change
        /// </summary>
        private void FrequencyTranslationDataChanged(object sender, EventArgs e)
        {
            RefreshModeledSCurve();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Reloads the graph data
        /// </summary>
        private void RefreshModeledSCurve()
        {
            if (FittingGraphViewModel == null) { return; }

            // Update properties that aren't related to the data for other memories
            var presetIndex = FittingGraphViewModel.GetModelInputSource().ToOptionalPresetIndex();
            if (presetIndex != null)
            {
                // Both curves become null when the modeling service is missing, which the graph
                // then has to handle.
                ModeledSCurve = FrequencyTranslationModelingService?.GetModeledResponse(presetIndex.Value, FittingDataManager.Coupler, FittingDataManager.LevelUnit).ToSortedList();
                InputSCurve = FrequencyTranslationModelingService?.GetHighFrequencySpeechInputSpectrum().ToSortedList();

                // The feature presets are indexed by the active preset index; this assumes that
                // index exists in the list.
                IFrequencyTranslationFeaturePreset currentFTPreset = FrequencyTranslationFeature?.FeaturePresets[presetIndex.Value];
                if (currentFTPreset != null)
                {
                    var currentBandwidthParameters = currentFTPreset.CurrentBandwidthParameterSet;
                    int targetStartingFrequency = currentBandwidthParameters.GetBandwidthTargetStartingFrequency();
                    int splittingFrequency = (int)currentBandwidthParameters.SplittingFrequency;

                    TargetRectangleLeft = targetStartingFrequency;
                    // The target bar spans from the starting frequency up to the splitting
                    // frequency, e.g. start 3000 and split 5000 give left 3000 and width 2000. A
                    // start above the split gives a negative width.
                    TargetRectangleWidth = splittingFrequency - targetStartingFrequency;
                    SplittingFrequency = splittingFrequency;
                }
            }

            // Update all of the Frequency Translation enabled properties
            _ftEnabledMemories = new Dictionary<int, bool>();
            // The dictionary is rebuilt from scratch on every refresh so memories no longer
            // relevant drop out. An empty dictionary, when the feature is absent, makes every
            // enabled property false.
            if (FrequencyTranslationFeature != null)
            {
                foreach (int index in RelevantPresets)
                {
                    _ftEnabledMemories.Add(index, FrequencyTranslationFeature.FeaturePresets[index].IsFrequencyTranslationEnabled.Position);
                }
            }

            // These notifications are raised even when no preset is active, because the per-memory
            // flags are refreshed regardless.
            OnPropertyChanged(nameof(IsFrequencyTranslationEnabled));
            OnPropertyChanged(nameof(IsFrequencyTranslationEnabledForAnyMemory));
            OnPropertyChanged(nameof(FrequencyTranslationEnabledMemories));
            OnPropertyChanged(nameof(IsInputSCurveVisible));
            OnPropertyChanged(nameof(IsModeledSCurveVisible));

            // Automated-test data is recalculated last, after all curve and flag values are final.
            FittingGraphViewModel?.AutomatedTesting?.CalculateAutoTestingData();
        }

        #endregion
    }
}
