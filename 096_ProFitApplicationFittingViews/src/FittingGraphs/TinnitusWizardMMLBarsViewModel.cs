/*
 * Builds one bar per tinnitus product channel for one fitting side and keeps the bars current.
 * Each bar spans its channel's frequency range and stands at that channel's minimum masking level.
 * A bar is visible only while the custom-stimulus wizard is at its minimum-masking-level step, and
 * channels flagged as not testable are drawn at 0. Bars are created once after MEF import and are
 * then recomputed by UpdateAllBars when the side changes, when the service reports new masking
 * levels, or when either instrument's fitting data changes. SetActive and SetInactive add and
 * remove these subscriptions together with the cues mediator binding.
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
    /// Non-shared creation gives every importer its own instance, so each side keeps separate bars
    /// and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusWizardMMLBarsViewModel : BinauralFittingViewModel, IPartImportsSatisfiedNotification
    {
        private ITinnitusFeature _tinnitusFeature;
        private ITinnitusCustomAcousticStimulusService _tinnitusAcousticValuesService;
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
 
        [ImportingConstructor]
        public TinnitusWizardMMLBarsViewModel(IFittingViewModelContext vmContext, ICurrentMemoryIndexProvider currentMemoryIndexProvider)
            : base(vmContext)
        {
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
        }
 
        /// <summary>
        /// Runs once MEF has set Side, so FittingInstrument resolves. Without custom-stimulus
        /// support Bars stays null, and every later update returns early.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (!SupportsStimulusMMLBars)
            {
                return;
            }
 
            CreateBars();
        }
 
        [Import]
        public FittingSide Side { get; set; }
 
        /// <summary>
        /// A side switch renews the masking-level subscription and recomputes the existing bars in
        /// place.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
 
            if (SupportsStimulusMMLBars)
            {
                AttachToWizardLevelUpdatedEvents();
                UpdateAllBars();
            }
        }
 
        private bool SupportsStimulusMMLBars => FittingInstrument.TinnitusManager.IsCustomStimulusAllowed;
 
        /// <summary>
        /// True only when the feature is present and at least one stored masking level is nonzero.
        /// A local copy ensures the null check and the query see the same reference.
        /// </summary>
        private bool HasMinimumMaskingLevelValues
        {
            get
            {
                var featureLocal = _tinnitusFeature;
                return featureLocal != null &&
                       featureLocal.CustomStimulusSubFeature.MinimumMaskingLevels.Any(x => x != 0);
            }
        }
 
        /// <summary>
        /// Reflects the wizard's current step, read fresh on each access. Bars are hidden at every
        /// other step even when they have levels.
        /// </summary>
        private bool IsMMLTestActive =>
            FittingInstrument.TinnitusManager.CustomStimulusWizardStatus == TinnitusWizardStatus.MinimumMaskingLevel;
 
        /// <summary>
        /// Caches the feature and service for later updates and builds the bars in channel order.
        /// </summary>
        private void CreateBars()
        {
            _tinnitusFeature = FittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
            _tinnitusAcousticValuesService = FittingInstrument.VirtualHearingAid.GetComponent<ITinnitusCustomAcousticStimulusService>();
 
            ITinnitusFeaturePreset feature =
                _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
 
            // With any nonzero stored level, the service's coupler-mode masking levels for the
            // current memory are used, rounded with Math.Round's default half-to-even rule, so
            // 41.5 gives 42 and 40.5 gives 40. Otherwise the stored levels are used as they are.
            IReadOnlyList<int> minimumMaskingLevels = HasMinimumMaskingLevelValues
                ? _tinnitusAcousticValuesService.GetMinimumMaskingLevelsForCouplerMode(FittingInstrument.ModelAndTargetParameters.Coupler,
                        _currentMemoryIndexProvider.CurrentMemoryIndex)
                    .SelectToArray(x => (int)Math.Round(x, 0))
                : _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels;
 
            ObservableCollection<TinnitusBarViewModel> bars = new ObservableCollection<TinnitusBarViewModel>();
            foreach (IProductChannel productChannel in FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels)
            {
                var freqMin = productChannel.LowFrequency;
                var width = productChannel.HighFrequency - freqMin;
                // A stored 0 keeps the bar at 0 regardless of the coupler value; any other value
                // is clamped to at least 0. Example: stored 45 with coupler 43.4 gives 43; a
                // coupler value of -1.6 gives -2 and then 0.
                double minimumMaskingLevelForChannel = _tinnitusFeature?.CustomStimulusSubFeature.MinimumMaskingLevels[productChannel.Index] == 0
                    ? 0
                    : Math.Max(0, minimumMaskingLevels[productChannel.Index]);
                // Needs all three conditions: the MML wizard step, an enabled band in the current
                // memory's preset, and a positive level.
                var isVisible = IsMMLTestActive && feature.Bands[productChannel.Index].Enabled && minimumMaskingLevelForChannel > 0;
 
                bars.Add(new TinnitusBarViewModel(freqMin, width, minimumMaskingLevelForChannel, isVisible));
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
        /// Must be assigned before BindToTinnitusCuesMediator; binding is skipped while it or its
        /// mediator is null, and the cue handlers read indexes through it.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; set; }
 
        /// <summary>
        /// Detaching first prevents duplicate handlers from the repeated calls in SetActive and
        /// OnSideChanged. Nothing is attached before CreateBars has fetched the service.
        /// </summary>
        private void AttachToWizardLevelUpdatedEvents()
        {
            DetachFromWizardLevelUpdatedEvents();
 
            if (_tinnitusAcousticValuesService == null)
            {
                return;
            }
            _tinnitusAcousticValuesService.MinimumMaskingLevelsChanged += MinimumMaskingLevelChanged;
        }
 
        private void MinimumMaskingLevelChanged(object sender, EventArgs e)
        {
            UpdateAllBars();
        }
 
        private void DetachFromWizardLevelUpdatedEvents()
        {
            if (_tinnitusAcousticValuesService == null)
            {
                return;
            }
 
            _tinnitusAcousticValuesService.MinimumMaskingLevelsChanged -= MinimumMaskingLevelChanged;
        }
 
        /// <summary>
        /// Based solely on the first bar and has no setter, so UpdateAllBars raises its change
        /// notification. Because visibility includes the wizard step, the legend hides outside the
        /// MML step.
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
        /// True if any fitting preset of this side enables the stimulus; the bars and the current
        /// memory play no part.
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
        /// Unbinds before binding so handlers are never doubled. Handlers go on the shared mediator
        /// instance, but only when the graph view model has its own mediator.
        /// </summary>
        public void BindToTinnitusCuesMediator()
        {
            if (!SupportsStimulusMMLBars)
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
            if (!SupportsStimulusMMLBars)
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
        /// The could-not-test flags are indexed by bar position. A flagged channel gets level 0 and
        /// therefore stays hidden.
        /// </summary>
        private void UpdateSingleBar(IAdjustment<int> bandAdjustment, int value, int index)
        {
            IReadOnlyList<bool> couldNotTestMmlValues =
                _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels;
 
            // A negative index leaves every bar unchanged.
            if (index > -1)
            {
                var channel = FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels[index];
                Bars[index].FreqMin = channel.LowFrequency;
                Bars[index].Width = channel.HighFrequency - channel.LowFrequency;
                Bars[index].StimulusLevel = couldNotTestMmlValues[index] ? 0 : Math.Max(0, value);
                Bars[index].IsVisible = IsMMLTestActive && bandAdjustment.Enabled && Bars[index].StimulusLevel > 0;
            }
        }
        /// <summary>
        /// Returns immediately when CreateBars never ran. Bar i is paired with position i in the
        /// channel list, the level lists, the preset bands and the could-not-test flags.
        /// </summary>
        private void UpdateAllBars()
        {
            if(Bars is null) return;
            var minimumMaskingLevellValues = HasMinimumMaskingLevelValues
                ? _tinnitusAcousticValuesService
                    .GetMinimumMaskingLevelsForCouplerMode(FittingInstrument.ModelAndTargetParameters.Coupler,
                        _currentMemoryIndexProvider.CurrentMemoryIndex).SelectToArray(x => (int)Math.Round(x, 0))
                : _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels;
 
            for (var i = 0; i < Bars.Count; i++)
            {
                ITinnitusFeaturePreset feature =
                    _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
 
                // A stored 0 keeps the level at 0; flags and clamping are applied in
                // UpdateSingleBar.
                int minimumMaskingLevel = (_tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels[i] == 0)
                    ? 0
                    : minimumMaskingLevellValues[i];
 
                UpdateSingleBar(feature.Bands[i], minimumMaskingLevel, i);
            }
            OnPropertyChanged(nameof(IsLegendVisible));
        }
 
        /// <summary>
        /// Binding and attaching happen before the refresh, so the bars are correct when the view
        /// shows. Fitting data events from both instruments are watched, so a change on either side
        /// refreshes these bars, including a change of wizard step if it raises that event.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
 
            if (!SupportsStimulusMMLBars)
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
        /// Reverses each subscription SetActive made, so the inactive view ignores mediator,
        /// service and instrument events.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
 
            if (!SupportsStimulusMMLBars)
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
            if (!SupportsStimulusMMLBars)
            {
                return;
            }
 
            UpdateAllBars();
        }
 
        /// <summary>
        /// Graph-originated selections are skipped. Otherwise each bar takes the mediator's
        /// selected flag at its index, and a null list deselects all bars.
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
        /// Copies hover flags by index; a null list clears hover everywhere.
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
        /// Resets selection only and leaves hover untouched.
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
