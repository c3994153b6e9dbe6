/*
 * Builds one bar per tinnitus product channel for one fitting side and keeps the bars current.
 * Each bar spans its channel's frequency range and stands at that channel's minimum detection
 * level. Bars are created once after MEF import and are then recomputed by UpdateAllBars when the
 * side changes, when the stimulus service reports new detection levels, or when either
 * instrument's fitting data changes. These subscriptions are added in SetActive and removed in
 * SetInactive, and only while the instrument allows a custom stimulus. Bar hover and selection
 * follow the shared tinnitus cues mediator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Tinnitus;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Framework.Components;
 
namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Non-shared creation gives every importer its own instance, so each side's graph has its own
    /// bars and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusWizardMDLBarsViewModel : BinauralFittingViewModel, IPartImportsSatisfiedNotification
    {
        private ITinnitusFeature _tinnitusFeature;
        private ITinnitusCustomAcousticStimulusService _tinnitusAcousticValuesService;
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
 
        [ImportingConstructor]
        public TinnitusWizardMDLBarsViewModel(IFittingViewModelContext vmContext, ICurrentMemoryIndexProvider currentMemoryIndexProvider)
            : base(vmContext)
        {
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
        }
 
        /// <summary>
        /// Runs after MEF has set the imported Side, so FittingInstrument can be resolved here.
        /// Without custom-stimulus support no bars are made and Bars stays null, which turns later
        /// updates into no-ops.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (!SupportsStimulusMDLBars)
            {
                return;
            }
 
            CreateBars();
        }
 
        [Import]
        public FittingSide Side { get; set; }
 
        /// <summary>
        /// A side switch renews the service subscription and recomputes all bars in place; the bar
        /// collection itself is not rebuilt.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
 
            if (SupportsStimulusMDLBars)
            {
                AttachToWizardLevelUpdatedEvents();
                UpdateAllBars();
            }
        }
 
        private bool SupportsStimulusMDLBars => FittingInstrument.TinnitusManager.IsCustomStimulusAllowed;
 
        /// <summary>
        /// True only when the feature exists and at least one stored detection level is nonzero.
        /// The field is read once into a local, so the null check and the query use the same
        /// reference.
        /// </summary>
        private bool HasMinimumDetectionLevelValues
        {
            get
            {
                var featureLocal = _tinnitusFeature;
                return featureLocal != null &&
                       featureLocal.CustomStimulusSubFeature.MinimumDetectionLevels.Any(x => x != 0);
            }
        }
 
        /// <summary>
        /// Caches the feature and service for all later updates, then makes one bar per tinnitus
        /// channel in channel order.
        /// </summary>
        private void CreateBars()
        {
            _tinnitusFeature = FittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
            _tinnitusAcousticValuesService = FittingInstrument.VirtualHearingAid.GetComponent<ITinnitusCustomAcousticStimulusService>();
 
            ITinnitusFeaturePreset feature =
                _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
 
            // If any stored level is nonzero, the service's coupler-mode levels for the current
            // memory are used, rounded to whole numbers. Math.Round without a mode rounds halves
            // to even, so 27.5 gives 28 and 26.5 gives 26. Otherwise the stored levels are used
            // unchanged.
            IReadOnlyList<int> minimumDetectionLevels = HasMinimumDetectionLevelValues
                ? _tinnitusAcousticValuesService.GetMinimumDetectionLevelsForCouplerMode(FittingInstrument.ModelAndTargetParameters.Coupler,
                        _currentMemoryIndexProvider.CurrentMemoryIndex)
                    .SelectToArray(x => (int)Math.Round(x, 0))
                : _tinnitusFeature?.CustomStimulusSubFeature.MinimumDetectionLevels;
 
            ObservableCollection<TinnitusBarViewModel> bars = new ObservableCollection<TinnitusBarViewModel>();
            foreach (IProductChannel productChannel in FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels)
            {
                var freqMin = productChannel.LowFrequency;
                var width = productChannel.HighFrequency - freqMin;
                // A stored level of 0 forces the bar to 0 whatever the coupler value; any other
                // value is clamped to at least 0. Example: stored 30 with coupler 27.6 gives 28,
                // while a coupler value of -3.2 rounds to -3 and clamps to 0.
                double minimumDetectionLevelForChannel = _tinnitusFeature?.CustomStimulusSubFeature.MinimumDetectionLevels[productChannel.Index] == 0
                    ? 0
                    : Math.Max(0, minimumDetectionLevels[productChannel.Index]);
                // A bar is shown only when its band is enabled in the current memory's preset and
                // its level is above 0, so zeroed or clamped channels stay hidden.
                var isVisible = feature.Bands[productChannel.Index].Enabled && minimumDetectionLevelForChannel > 0;
 
                bars.Add(new TinnitusBarViewModel(freqMin, width, minimumDetectionLevelForChannel, isVisible));
            }
 
            Bars = bars;
        }
 
        public IFittingInstrument FittingInstrument => Instruments[Side];
 
        private ObservableCollection<TinnitusBarViewModel> _bars;
        public ObservableCollection<TinnitusBarViewModel> Bars
        {
            get => _bars;
            set => SetProperty(ref _bars, value);
        }
 
        /// <summary>
        /// The owner must set this before BindToTinnitusCuesMediator, because binding is skipped
        /// while it or its mediator is null. The cue handlers also read their indexes through it.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; set; }
 
        /// <summary>
        /// Detaching first keeps the repeated calls from SetActive and OnSideChanged from adding
        /// the handler twice. Nothing is attached until CreateBars has fetched the service.
        /// </summary>
        private void AttachToWizardLevelUpdatedEvents()
        {
            DetachFromWizardLevelUpdatedEvents();
 
            if (_tinnitusAcousticValuesService == null)
            {
                return;
            }
            _tinnitusAcousticValuesService.MinimumDetectionLevelsChanged += MinimumDetectionLevelChanged;
        }
 
        private void MinimumDetectionLevelChanged(object sender, EventArgs e)
        {
            UpdateAllBars();
        }
 
        private void DetachFromWizardLevelUpdatedEvents()
        {
            if (_tinnitusAcousticValuesService == null)
            {
                return;
            }
 
            _tinnitusAcousticValuesService.MinimumDetectionLevelsChanged -= MinimumDetectionLevelChanged;
        }
 
        /// <summary>
        /// Taken from the first bar alone. There is no setter, so UpdateAllBars raises its change
        /// notification itself.
        /// </summary>
        public bool IsLegendVisible
        {
            get
            {
                if (_bars == null || _bars.Count == 0)
                {
                    return false;
                }
 
                return _bars[0].IsVisible;
            }
        }
 
        /// <summary>
        /// True if any fitting preset of this side's hearing aid has the stimulus enabled,
        /// regardless of the bars or the current memory.
        /// </summary>
        public bool IsLegendVisibleInAnyMemory
        {
            get
            {
                foreach (var preset in FittingInstrument.VirtualHearingAid.PresetConfiguration.FittingPresets)
                {
                    if (FittingInstrument.TinnitusManager.IsStimulusEnabled(preset))
                    {
                        return true;
                    }
                }
 
                return false;
            }
        }
        
        /// <summary>
        /// Unbinds first so handlers never stack up. Handlers are attached to the shared mediator
        /// instance, but only when the graph view model carries a mediator.
        /// </summary>
        public void BindToTinnitusCuesMediator()
        {
            if (!SupportsStimulusMDLBars)
            {
                return;
            }
 
            UnbindFromTinnitusCuesMediator();
            if (FittingGraphViewModel is not null && FittingGraphViewModel.TinnitusCuesMediator is not null)
            {
                TinnitusCuesMediator.Instance.HoveredIndexesChanged += TinnitusCuesMediator_HoveredIndexesChanged;
                TinnitusCuesMediator.Instance.SelectedIndexesChanged += TinnitusCuesMediator_SelectedIndexesChanged;
                TinnitusCuesMediator.Instance.SelectionCleared += TinnitusCuesMediator_SelectionCleared;
            }
        }
 
        public void UnbindFromTinnitusCuesMediator()
        {
            if (!SupportsStimulusMDLBars)
            {
                return;
            }
 
            if (FittingGraphViewModel is not null && FittingGraphViewModel.TinnitusCuesMediator is not null)
            {
                TinnitusCuesMediator.Instance.HoveredIndexesChanged -= TinnitusCuesMediator_HoveredIndexesChanged;
                TinnitusCuesMediator.Instance.SelectedIndexesChanged -= TinnitusCuesMediator_SelectedIndexesChanged;
                TinnitusCuesMediator.Instance.SelectionCleared -= TinnitusCuesMediator_SelectionCleared;
            }
        }
 
        /// <summary>
        /// Updates bar index in place from the channel at the same position and clamps negative
        /// levels to 0. A negative index leaves every bar untouched.
        /// </summary>
        private void UpdateSingleBar(IAdjustment<int> bandAdjustment, int value, int index)
        {
            if (index > -1)
            {
                var channel = FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels[index];
                Bars[index].FreqMin = channel.LowFrequency;
                Bars[index].Width = channel.HighFrequency - channel.LowFrequency;
                Bars[index].StimulusLevel = Math.Max(0, value);
                Bars[index].IsVisible = bandAdjustment.Enabled && Bars[index].StimulusLevel > 0;
            }
        }
        /// <summary>
        /// Returns at once if bars were never created. The level source is chosen as in CreateBars,
        /// but bar i is paired with position i in the channel list, the level lists and the preset
        /// bands.
        /// </summary>
        private void UpdateAllBars()
        {
            if(Bars == null) return;
            var minimumDetectionLevellValues = HasMinimumDetectionLevelValues
                ? _tinnitusAcousticValuesService
                    .GetMinimumDetectionLevelsForCouplerMode(FittingInstrument.ModelAndTargetParameters.Coupler,
                        _currentMemoryIndexProvider.CurrentMemoryIndex).SelectToArray(x => (int)Math.Round(x, 0))
                : _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels;
 
            for (var i = 0; i < Bars.Count; i++)
            {
                ITinnitusFeaturePreset feature =
                    _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
 
                // A stored 0 keeps the bar at 0. Clamping of negative values happens in
                // UpdateSingleBar.
                int minimumDetectionLevel = (_tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels[i] == 0)
                    ? 0
                    : minimumDetectionLevellValues[i];
 
                UpdateSingleBar(feature.Bands[i], minimumDetectionLevel, i);
            }
            OnPropertyChanged(nameof(IsLegendVisible));
        }
 
        /// <summary>
        /// Cues are bound and level changes attached before the refresh, so the bars are current
        /// when the view appears. Both instruments' fitting data events are watched, so a change on
        /// either side refreshes this side's bars.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
 
            if (!SupportsStimulusMDLBars)
            {
                return;
            }
 
            BindToTinnitusCuesMediator();
            AttachToWizardLevelUpdatedEvents();
            UpdateAllBars();
 
            LeftFI.FittingDataChanged += OnFittingDataChanged;
            RightFI.FittingDataChanged += OnFittingDataChanged;
        }
 
        /// <summary>
        /// Undoes every subscription made by SetActive, so an inactive view stops reacting to
        /// mediator, service and instrument events.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
 
            if (!SupportsStimulusMDLBars)
            {
                return;
            }
 
            UnbindFromTinnitusCuesMediator();
            DetachFromWizardLevelUpdatedEvents();
 
            LeftFI.FittingDataChanged -= OnFittingDataChanged;
            RightFI.FittingDataChanged -= OnFittingDataChanged;
        }
 
        private void OnFittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (!SupportsStimulusMDLBars)
            {
                return;
            }
 
            UpdateAllBars();
        }
 
        /// <summary>
        /// Selections that came from the graph itself are ignored. Otherwise each bar copies the
        /// mediator's selected flag at the same index, and a null index list deselects every bar.
        /// </summary>
        private void TinnitusCuesMediator_SelectedIndexesChanged(object sender, TinnitusSelectionChangedEventArgs e)
        {
            if (e.Source == TinnitusSelectionChangedSource.Graph)
            {
                return;
            }
 
            // check for null
            if (Bars is null)
            {
                return;
            }
 
            for (var i = 0; i < Bars.Count; i++)
            {
                Bars[i].Selected = FittingGraphViewModel.TinnitusCuesMediator.SelectedIndexes is not null && FittingGraphViewModel.TinnitusCuesMediator.SelectedIndexes[i];
            }
        }
 
        /// <summary>
        /// Hover flags are copied by index in the same way; a null list clears hover on all bars.
        /// </summary>
        private void TinnitusCuesMediator_HoveredIndexesChanged(object sender, EventArgs e)
        {
            // check for null
            if (Bars is null)
            {
                return;
            }
 
            for (var i = 0; i < Bars.Count; i++)
            {
                Bars[i].Hovered = FittingGraphViewModel.TinnitusCuesMediator.HoveredIndexes is not null && FittingGraphViewModel.TinnitusCuesMediator.HoveredIndexes[i];
            }
        }
 
        /// <summary>
        /// Only the selection is cleared; hover state stays as it is.
        /// </summary>
        private void TinnitusCuesMediator_SelectionCleared(object sender, EventArgs e)
        {
            if (Bars is null)
            {
                return;
            }

            for (var i = 0; i < Bars.Count; i++)
            {
                Bars[i].Selected = false;
            }
        }
    }
}
