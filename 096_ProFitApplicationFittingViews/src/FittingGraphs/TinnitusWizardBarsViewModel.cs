/*
 * Builds and maintains one bar per tinnitus product channel for the fitting graph of one side,
 * each holding the channel's frequency span, a modeled stimulus level and whether its band is
 * enabled. Bars are created in OnImportsSatisfied and later updated in place by UpdateSingleBar
 * and UpdateAllBars. These updates are driven by band, stimulus-mode, memory-enabled,
 * masking-level, memory index, memory environment and fitting-data events. SetActive subscribes
 * and SetInactive unsubscribes the same set, and each Attach method detaches first so repeated
 * attaches don't stack handlers. Hover and selection come from the shared TinnitusCuesMediator,
 * and none of this runs when the tinnitus manager does not allow a custom stimulus.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.Tinnitus;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// View model that displays the tinnitus enhanced relief fitting graph bars
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusWizardBarsViewModel : BinauralFittingViewModel, IPartImportsSatisfiedNotification
    {
        private ITinnitusFeature _tinnitusFeature;
        private ITinnitusModelingService _tinnitusModelingService;

        /// <summary>
        /// Preset for the current memory index. CreateBars sets it and UpdateMemoryController
        /// refreshes it, and both bar updates read band indices and the preset index from it.
        /// </summary>
        private ITinnitusFeaturePreset _currentTinnitusFeaturePreset;
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
        private readonly IMemoryEnvironmentProvider _memoryEnvironmentChangedProvider;
        /// <summary>
        /// Index i of this list, of the product channels and of the preset's bands all refer to the
        /// same band. UpdateSingleBar relies on this alignment.
        /// </summary>
        private ObservableCollection<TinnitusBarViewModel> _bars;

        /// <summary>
        /// FittingGraphViewModel
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        [ImportingConstructor]
        public TinnitusWizardBarsViewModel(IFittingViewModelContext vmContext, ICurrentMemoryIndexProvider currentMemoryIndexProvider, IMemoryEnvironmentProvider memoryEnvironmentChangedProvider) 
            : base(vmContext)
        {
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            _memoryEnvironmentChangedProvider = memoryEnvironmentChangedProvider;
        }

        /// <summary>
        /// Chooses which of the binaural instruments FittingInstrument returns, so every instrument
        /// lookup depends on it.
        /// </summary>
        [Import]
        public FittingSide Side { get; set; }

        /// <inheritdoc />
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            // After a side change, band handlers are attached again for the current memory and
            // every bar is recomputed.
            if (SupportsStimulusWizardBars)
            {
                AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
                UpdateAllBars();
            }
        }

        /// <summary>
        /// Is Enhanced Relief Wizard supported by this tool instance.
        /// </summary>
        private bool SupportsStimulusWizardBars
        {
            // Checked by OnImportsSatisfied, SetActive, SetInactive, OnSideChanged, the mediator
            // binding methods and OnFittingDataChanged. When it is false, no bars are built and
            // none of these subscriptions are made.
            get { return FittingInstrument.TinnitusManager.IsCustomStimulusAllowed; }
        }

        /// <summary>
        /// Creates bars for each frequency.
        /// </summary>
        private void CreateBars()
        {
            _tinnitusFeature = FittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();

            _currentTinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];

            _tinnitusModelingService = FittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusModelingService>();

            var couldNotTestMMLs = _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels;

            var bars = new ObservableCollection<TinnitusBarViewModel>();
            foreach (var productChannel in FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels)
            {
                // The bar level is 0 while the wizard is in the minimum masking level step and
                // this channel is flagged as not testable. Otherwise it is the modeled level
                // clamped at 0, so a modeled 35.2 stays 35.2, while -4, or the -1 returned on
                // failure, becomes 0.
                var modeledSpl = IsMMLTestActive && couldNotTestMMLs[productChannel.Index] ? 0 : Math.Max(0, GetModeledBandValue(((IHasPresetIndex)_currentTinnitusFeaturePreset).PresetIndex, productChannel.Index));

                var band = _currentTinnitusFeaturePreset.Bands[productChannel.Index];
                var freqMin = productChannel.LowFrequency;
                // For example, a channel from 500 to 1000 gives a bar starting at 500 with width
                // 500.
                var width = productChannel.HighFrequency - freqMin;

                // A bar starts visible only if its band is enabled.
                var bar = new TinnitusBarViewModel(freqMin, width, modeledSpl, band.Enabled);

                bars.Add(bar);
            }

            // The new list replaces the old one in a single SetProperty call, so one change
            // notification covers all bars.
            Bars = bars;
        }

        /// <summary>
        /// Gets a modeled value for the input parameters.
        /// </summary>
        /// <param name="idxPreset">Preset index.</param>
        /// <param name="idxBand">Band index.</param>
        /// <returns></returns>
        private double GetModeledBandValue(int idxPreset, int idxBand)
        {
            try
            {
                // Any exception from the modeling call, including one from a null modeling
                // service, is turned into -1, which both callers clamp to 0 with Math.Max.
                return _tinnitusModelingService.GetStimulusLevel(idxPreset, idxBand, FittingInstrument.ModelAndTargetParameters.Coupler);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets the FittingInstrument
        /// </summary>
        public IFittingInstrument FittingInstrument
        {
            // Indexes the instrument set by Side, so it only gives the intended side once Side has
            // been imported.
            get { return this.Instruments[Side]; }
        }

        /// <summary>
        /// Gets the bars.
        /// </summary>
        public ObservableCollection<TinnitusBarViewModel> Bars
        {
            get { return _bars; }
            set { this.SetProperty(ref _bars, value); }
        }

        /// <summary>
        /// Clears the bar selections.
        /// </summary>
        public void ClearAllSelections()
        {
            // The Graph source marks the event as raised here, so this view model's own
            // SelectedIndexesChanged handler ignores it.
            TinnitusCuesMediator.Instance.FireSelectedIndexesChanged(TinnitusSelectionChangedSource.Graph);
        }

        /// <summary>
        /// Updates the TinnitusFeaturePreset which correlates to the currently selected memory index.
        /// </summary>
        private void UpdateMemoryController()
        {
            _currentTinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
        }

        /// <summary>
        /// Attach to derived and baseline stimulus updated events.
        /// </summary>
        private void AttachToStimulusUpdatedEvents(int memIndex)
        {
            // All presets are cleared first, so only the bands of the given memory end up feeding
            // UpdateSingleBar.
            DetachFromStimulusUpdatedEvents();

            foreach (var bandFeature in _tinnitusFeature.FeaturePresets[memIndex].Bands)
            {
                // Enabled and position changes both go to the same handler, which recomputes only
                // the bar for that band.
                var adjustment = (IReadOnlyAdjustment<int>)bandFeature;
                adjustment.EnabledChanged += Band_PropertyChanged;
                adjustment.PositionChanged += Band_PropertyChanged;
            }

            // A masking-level change can affect every channel's flag, so it triggers a full update
            // rather than a single bar.
            _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevelsChanged += MinimumMaskingLevelsChanged;
        }

        private void MinimumMaskingLevelsChanged(object sender, EventArgs e)
        {
            UpdateAllBars();
        }

        /// <summary>
        /// Update any changes to single band.
        /// </summary>
        private void Band_PropertyChanged(object sender, EventArgs e)
        {
            // The sender is the band adjustment itself, and UpdateSingleBar finds its index by it.
            UpdateSingleBar((IAdjustment<int>)sender);
        }

        /// <summary>
        /// Detach from derived and baseline stimulus updated events.
        /// </summary>
        private void DetachFromStimulusUpdatedEvents()
        {
            // Every preset is walked rather than only the current one, because the handlers may
            // have been attached while a different memory was selected.
            foreach (var tinnitusFeaturePreset in _tinnitusFeature.FeaturePresets)
            {
                foreach (var bandFeature in tinnitusFeaturePreset.Bands)
                {
                    var adjustment = (IReadOnlyAdjustment<int>)bandFeature;
                    adjustment.EnabledChanged -= Band_PropertyChanged;
                    adjustment.PositionChanged -= Band_PropertyChanged;
                }
            }

            _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevelsChanged -= MinimumMaskingLevelsChanged;
        }

        /// <inheritdoc />
        public bool IsLegendVisible
        {
            // The legend takes the first bar's visibility, and is false when there are no bars.
            get { return (_bars != null && _bars.Count > 0) ? _bars[0].IsVisible : false; }
        }

        /// <inheritdoc />
        public bool IsLegendVisibleInAnyMemory
        {
            get
            {
                // Returns true at the first fitting preset whose stimulus is enabled, and false
                // when none is or the list is empty.
                foreach (var presetIndex in FittingInstrument.VirtualHearingAid.PresetConfiguration.FittingPresets)
                {
                    if (FittingInstrument.TinnitusManager.IsStimulusEnabled(presetIndex))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <inheritdoc />
        public void BindToTinnitusCuesMediator()
        {
            if (!SupportsStimulusWizardBars)
            {
                return;
            }

            // Unbinding first keeps repeated calls from adding the handlers twice.
            UnbindFromTinnitusCuesMediator();

            // The handlers read indexes through FittingGraphViewModel.TinnitusCuesMediator, so
            // they are attached only while that is set. The events themselves come from the shared
            // TinnitusCuesMediator.Instance.
            if (FittingGraphViewModel?.TinnitusCuesMediator != null)
            {
                TinnitusCuesMediator.Instance.HoveredIndexesChanged += TinnitusCuesMediator_HoveredIndexesChanged;
                TinnitusCuesMediator.Instance.SelectedIndexesChanged += TinnitusCuesMediator_SelectedIndexesChanged;
                TinnitusCuesMediator.Instance.SelectionCleared += TinnitusCuesMediator_SelectionCleared;
            }
        }

        /// <inheritdoc />
        public void UnbindFromTinnitusCuesMediator()
        {
            if (!SupportsStimulusWizardBars)
            {
                return;
            }

            if (FittingGraphViewModel?.TinnitusCuesMediator != null)
            {
                TinnitusCuesMediator.Instance.HoveredIndexesChanged -= TinnitusCuesMediator_HoveredIndexesChanged;
                TinnitusCuesMediator.Instance.SelectedIndexesChanged -= TinnitusCuesMediator_SelectedIndexesChanged;
                TinnitusCuesMediator.Instance.SelectionCleared -= TinnitusCuesMediator_SelectionCleared;
            }
        }

        private bool IsMMLTestActive
        {
            // True only while the custom stimulus wizard is in its minimum masking level step,
            // which is when untestable channels are drawn at 0.
            get { return FittingInstrument.TinnitusManager.CustomStimulusWizardStatus == TinnitusWizardStatus.MinimumMaskingLevel; }
        }

        /// <summary>
        /// Update any changes to single band.
        /// </summary>
        /// <param name="bandAdjustment"></param>
        private void UpdateSingleBar(IAdjustment<int> bandAdjustment)
        {
            // IndexOf returns -1 for a band that belongs to another memory's preset, and such a
            // change leaves every bar untouched.
            var bandIndex = _currentTinnitusFeaturePreset.Bands.AsList().IndexOf(bandAdjustment);
            var couldNotTestMMLs = _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels;
            if (bandIndex > -1)
            {
                // Uses the same level rule as CreateBars, so a bar recomputed here matches one
                // freshly created.
                var modeledSpl = IsMMLTestActive && couldNotTestMMLs[bandIndex] ? 0 : Math.Max(0, GetModeledBandValue(((IHasPresetIndex)_currentTinnitusFeaturePreset).PresetIndex, bandIndex));

                // The product channel at the band's index supplies the frequency span, relying on
                // channels and bands sharing indices.
                var productChannel = FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels[bandIndex];
                Bars[bandIndex].FreqMin = productChannel.LowFrequency;
                Bars[bandIndex].Width = productChannel.HighFrequency - productChannel.LowFrequency;
                Bars[bandIndex].StimulusLevel = modeledSpl;
                // Visibility follows the band's enabled state, which IsLegendVisible later reads
                // from the first bar.
                Bars[bandIndex].IsVisible = bandAdjustment.Enabled;
            }
        }

        /// <summary>
        /// Update any changes to the preset.
        /// </summary>
        private void UpdateAllBars()
        {
            // Before CreateBars has run there are no bars to update.
            if (Bars == null)
            {
                return;
            }

            foreach (var bandAdjustment in _currentTinnitusFeaturePreset.Bands)
            {
                UpdateSingleBar(bandAdjustment);
            }

            // Raised after the loop because IsLegendVisible reads Bars[0].IsVisible, which the
            // loop may have just changed.
            this.OnPropertyChanged(() => this.IsLegendVisible);
        }

        /// <inheritdoc />
        protected override void SetActive()
        {
            base.SetActive();

            if (!SupportsStimulusWizardBars)
            {
                return;
            }

            // Memory and environment changes re-point the preset and move the band handlers before
            // the bars are recomputed.
            _currentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentChangedProvider.CurrentMemoryEnvironmentChanged += TinnitusBarsViewModel_MemoryEnvironmentChanged;

            // Each of these detaches first, so activating again without a deactivation does not
            // double-subscribe.
            AttachMemoryEnabledChanged();
            AttachToStimulusEnabledChanged();
            BindToTinnitusCuesMediator();
            AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);

            // Levels are recomputed on activation because no handlers were attached while the view
            // was inactive.
            UpdateAllBars();

            // Fitting data on either side can change the modelled levels. The handler acts only
            // when the bars are supported.
            LeftFI.FittingDataChanged += OnFittingDataChanged;
            RightFI.FittingDataChanged += OnFittingDataChanged;

        }



        /// <summary>
        /// Called when the view becomes inactive.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();

            if (!SupportsStimulusWizardBars)
            {
                return;
            }

            // Mirrors SetActive, removing each subscription it added.
            _currentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentChangedProvider.CurrentMemoryEnvironmentChanged -= TinnitusBarsViewModel_MemoryEnvironmentChanged;

            DetachMemoryEnabledChanged();
            DetachFromStimulusEnabledChanged();
            UnbindFromTinnitusCuesMediator();
            DetachFromStimulusUpdatedEvents();

            LeftFI.FittingDataChanged -= OnFittingDataChanged;
            RightFI.FittingDataChanged -= OnFittingDataChanged;

        }

        private void OnFittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (SupportsStimulusWizardBars)
            {
                UpdateAllBars();
            }
        }

        /// <summary>
        /// Detaches from the IsStimulusEnabled of each memory setting.
        /// </summary>
        private void DetachFromStimulusEnabledChanged()
        {
            foreach (var tinnitusFeaturePreset in _tinnitusFeature.FeaturePresets)
            {
                tinnitusFeaturePreset.TinnitusStimulusMode.PositionChanged -= TinnitusStimulusMode_PositionChanged;
            }
        }

        /// <summary>
        /// Attaches to the IsStimulusEnabled of each memory setting.
        /// </summary>
        private void AttachToStimulusEnabledChanged()
        {
            // Detaching from all presets and then attaching only to the current one means a
            // stimulus-mode change in another memory does not refresh these bars.
            DetachFromStimulusEnabledChanged();

            if (_currentTinnitusFeaturePreset != null)
            {
                _currentTinnitusFeaturePreset.TinnitusStimulusMode.PositionChanged += TinnitusStimulusMode_PositionChanged;
            }
        }

        /// <summary>
        /// Update if there is a change in the Stimulus Enabled
        /// </summary>
        private void TinnitusStimulusMode_PositionChanged(object sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
        {
            UpdateAllBars();
        }

        /// <summary>
        /// Update the selections when the mediator indicates a change.
        /// </summary>
        private void TinnitusCuesMediator_SelectedIndexesChanged(object sender, TinnitusSelectionChangedEventArgs e)
        {
            // Selections raised by ClearAllSelections carry the Graph source and are skipped here.
            if (e.Source == TinnitusSelectionChangedSource.Graph)
            {
                // Ignore changes that we raised
                return;
            }

            if (Bars == null)
            {
                return;
            }

            for (var i = 0; i < Bars.Count; i++)
            {
                // A null selection array deselects every bar; otherwise bar i takes flag i of the
                // mediator's array.
                Bars[i].Selected = this.FittingGraphViewModel.TinnitusCuesMediator.SelectedIndexes != null && this.FittingGraphViewModel.TinnitusCuesMediator.SelectedIndexes[i];
            }
        }

        /// <summary>
        /// Update the hover when the mediator indicates a change.
        /// </summary>
        private void TinnitusCuesMediator_HoveredIndexesChanged(object sender, EventArgs e)
        {
            if (Bars == null)
            {
                return;
            }

            for (var i = 0; i < Bars.Count; i++)
            {
                // Same rule as selection: a null hover array un-hovers every bar, otherwise bar i
                // follows flag i.
                Bars[i].Hovered = this.FittingGraphViewModel.TinnitusCuesMediator.HoveredIndexes != null && this.FittingGraphViewModel.TinnitusCuesMediator.HoveredIndexes[i];
            }
        }

        /// <summary>
        /// Clear selection when the mediator indicates a clear.
        /// </summary>
        private void TinnitusCuesMediator_SelectionCleared(object sender, EventArgs e)
        {
            if (Bars != null)
            {
                for (var i = 0; i < Bars.Count; i++)
                {
                    Bars[i].Selected = false;
                }
            }
        }

        private void TinnitusBarsViewModel_MemoryEnvironmentChanged(object sender, EventArgs e)
        {
            // The preset is re-read for the current memory index before the band handlers are
            // attached and the bars are recomputed from it.
            UpdateMemoryController();
            AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
            AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
            UpdateAllBars();
        }

        /// <summary>
        /// Attaches to the current memory index change.
        /// </summary>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // UpdateMemoryController runs first so that the stimulus-mode attach below uses the
            // new preset. After that, each per-memory subscription (bands, stimulus mode, memory
            // enabled) is moved to the new memory before the bars are recomputed.
            UpdateMemoryController();
            AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
            AttachToStimulusEnabledChanged();
            AttachMemoryEnabledChanged();
            UpdateAllBars();
        }

        /// <summary>
        /// Attaches to the current memory setting's IsPresetEnabled (memory enabled).
        /// </summary>
        private void AttachMemoryEnabledChanged()
        {
            // All memories are detached, then only the current memory's enabled flag is
            // subscribed, so toggling another memory does not refresh these bars.
            DetachMemoryEnabledChanged();

            var presetEnabledFeature = this.FittingInstrument.VirtualHearingAid.GetComponent<IPresetEnabledFeature>();

            presetEnabledFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex].IsPresetEnabled.PositionChanged += IsPresetEnabled_PositionChanged;
        }

        /// <summary>
        /// Update the graph if the memory is enabled or disabled.
        /// </summary>
        private void IsPresetEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            UpdateAllBars();
        }

        /// <summary>
        /// Detaches to each memory setting's IsPresetEnabled (memory enabled).
        /// </summary>
        private void DetachMemoryEnabledChanged()
        {
            foreach (var presetFeature in this.FittingInstrument.VirtualHearingAid.GetComponent<IPresetEnabledFeature>().FeaturePresets)
            {
                presetFeature.IsPresetEnabled.PositionChanged -= IsPresetEnabled_PositionChanged;
            }
        }

        /// <inheritdoc />
        public void OnImportsSatisfied()
        {
            // Without custom stimulus support no bars are built, Bars stays null and UpdateAllBars
            // returns early.
            if (!SupportsStimulusWizardBars)
            {
                return;
            }

            CreateBars();
        }
    }
}
