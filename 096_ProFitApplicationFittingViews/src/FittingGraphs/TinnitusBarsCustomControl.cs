/*
 * Drives a frequency graph of tinnitus stimulus bars for one fitting side, with one bar per band
 * of the current memory's tinnitus preset. OnImportsSatisfied builds the bars from the preset's
 * band positions. SetActive subscribes to memory, environment, stimulus-mode, band-position,
 * mediator and fitting-data events, and most of these lead to UpdateAllBars, which refreshes each
 * bar from the channel layout and the modeled stimulus level. The cached tinnitus feature and
 * modeling service are shared by every method. They must be fetched before the attach methods run,
 * because those methods return early while the feature is null. SetInactive removes the same
 * subscriptions, and TinnitusBarViewModel holds each bar's display state.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Framework.Components;

using Zenrovio.Shared.Framework.MVVM;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Fitting.Services;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System.ComponentModel.Design;
using PRINOZO.Common.EAModel;
using System.Linq.Expressions;

namespace ProFit.Application.FittingViews.FittingGraphs
{
  /// <summary>
  /// NonShared means the container creates a fresh instance for each import, so each graph gets its
  /// own bars and subscriptions.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class TinnitusBarsViewModel : BinauralFittingViewModel, IPartImportsSatisfiedNotification
  {
    /// <summary>
    /// Cached from the side's virtual hearing aid by UpdateTinnitusFeatureAndService; null when the
    /// aid is missing or lacks the component, and most methods then do nothing.
    /// </summary>
    private ITinnitusFeature _tinnitusFeature;
    private ITinnitusModelingService _tinnitusModelingService;
    private ObservableCollection<TinnitusBarViewModel> _bars;
    public FittingGraphViewModel FittingGraphViewModel { get; set; }

    #region Memory Index Provider
    /// <summary>
    /// Only the memory index provider is kept; the environment provider argument is not stored.
    /// </summary>
    [ImportingConstructor]
    public TinnitusBarsViewModel(IFittingViewModelContext vmContext, ICurrentMemoryIndexProvider currentMemoryIndexProvider, IMemoryEnvironmentProvider memoryEnvironmentChangedProvider) : base(vmContext)
    {
      _currentMemoryIndexProvider = currentMemoryIndexProvider;
    }
    #endregion

    [Import]
    public FittingSide Side { get; set; }

    /// <summary>
    /// A side change switches instruments, so the feature is fetched again, band events are
    /// re-subscribed for the current memory and every bar is refreshed.
    /// </summary>
    protected override void OnSideChanged(EventArgs e)
    {
      base.OnSideChanged(e);
      UpdateTinnitusFeatureAndService();
      AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
      UpdateAllBars();
    }
    private void UpdateTinnitusFeatureAndService()
    {
      _tinnitusFeature = FittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>();
      _tinnitusModelingService = FittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusModelingService>();
    }

    /// <summary>
    /// The catch-all returns null for any failure, such as a null feature or an out-of-range preset
    /// or band index; callers treat null as "no band here".
    /// </summary>
    private IAdjustment<int> GetBandAdjustment(int idxPreset, int idxBand)
    {
      try
      {
        return _tinnitusFeature.FeaturePresets[idxPreset].Bands[idxBand];
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Returns -1.0 on any failure; UpdateSingleBar clamps with Math.Max(0, …), so a failed model
    /// shows as a zero-height bar.
    /// </summary>
    private double GetModeledBandValue(int idxPreset, int idxBand)
    {
      try
      {
        return _tinnitusModelingService.GetStimulusLevel(idxPreset, idxBand, GetCoupler());
      }
      catch
      {
        return -1.0;
      }
    }
    private CouplerMode GetCoupler() => GetACurrentFittingInstrument().ModelAndTargetParameters.Coupler;

    /// <summary>
    /// Pairs band i with channel i, so the channel list must be at least as long as the band list.
    /// For a channel from 500 to 1000 Hz, FreqMin is 500 and Width is 500. The initial height is
    /// the band's raw position clamped at 0, not the modeled level; UpdateAllBars later replaces
    /// it.
    /// </summary>
    private void CreateBars()
    {
      if (_tinnitusFeature == null)
      {
        return;
      }

      var bars = new ObservableCollection<TinnitusBarViewModel>();
      var preset = _tinnitusFeature.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex];
      var channels = FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels;

      for (int i = 0; i < preset.Bands.Count; i++)
      {
        var bandCenter = channels[i].LowFrequency;
        var bandWidth = channels[i].HighFrequency - channels[i].LowFrequency;
        var bandValue = Math.Max(0, preset.Bands[i].Position);

        bars.Add(new TinnitusBarViewModel(bandCenter, bandWidth, bandValue, preset.Bands[i].Enabled));
      }

      // Assigning through the property raises a change notification so the view rebinds to the new
      // collection.
      this.Bars = bars;
    }

    private ICurrentMemoryIndexProvider _currentMemoryIndexProvider { get; set; }

    /// <summary>
    /// The setter neither notifies nor moves existing event subscriptions to the new provider.
    /// </summary>
    public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider
    {
      get => _currentMemoryIndexProvider;
      set
      {
        _currentMemoryIndexProvider = value;
      }
    }
    #region Outputs
    public IFittingInstrument FittingInstrument => Instruments[Side];

    public ObservableCollection<TinnitusBarViewModel> Bars
    {
      get => _bars;
      set => SetProperty(ref _bars, value);
    }
    #endregion

    /// <summary>
    /// Fires with source Graph, which TinnitusCuesMediator_SelectedIndexesChanged skips, so this
    /// model's own bars are not changed by the call.
    /// </summary>
    public void ClearAllSelections()
    {
      TinnitusCuesMediator.Instance.FireSelectedIndexesChanged(TinnitusSelectionChangedSource.Graph);
    }


    /// <summary>
    /// Detaches first so that repeated calls do not stack handlers; only the bands of the given
    /// memory are subscribed.
    /// </summary>
    private void AttachToStimulusUpdatedEvents(int memIndex)
    {
      DetachFromStimulusUpdatedEvents();


      if (_tinnitusFeature == null)
      {
        return;
      }

      for (int i = 0; i < _tinnitusFeature.FeaturePresets[memIndex].Bands.Count; i++)
      {
        _tinnitusFeature.FeaturePresets[memIndex].Bands[i].PositionChanged += BandAdjustment_PositionChanged;
      }
    }

    /// <summary>
    /// The sender is cast to IAdjustment&lt;int&gt;, and UpdateSingleBar then locates the bar by
    /// matching that reference.
    /// </summary>
    private void BandAdjustment_PositionChanged(object sender, PositionChangedEventArgs<int> e)
    {
      UpdateSingleBar((IAdjustment<int>)sender);
    }

    /// <summary>
    /// Removes the handler from every preset, for band indices up to the current memory's band
    /// count; removing a handler that was never added has no effect on a C# event.
    /// </summary>
    private void DetachFromStimulusUpdatedEvents()
    {

      if (_tinnitusFeature == null)
      {
        return;
      }

      for (int i = 0; i < _tinnitusFeature.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex].Bands.Count; i++)
      {
        _tinnitusFeature.FeaturePresets.ForEach(preset => preset.Bands[i].PositionChanged -= BandAdjustment_PositionChanged);
      }
    }

    /// <summary>
    /// Follows the first bar only, and is false when there are no bars.
    /// </summary>
    public bool IsLegendVisible
    {
      get
      {
        return Bars == null || Bars.Count == 0 ? false : Bars[0].IsVisible;
      }
    }

    /// <summary>
    /// Once SetVisibility has run, its value takes precedence over the presets' stimulus state for
    /// the rest of this instance's life.
    /// </summary>
    public bool IsLegendVisibleInAnyMemory
    {
      get
      {
        if (_tinnitusFeature == null)
        {
          return false;
        }
        else if (_isVisibleOverride.HasValue)
        {
          return _isVisibleOverride.Value;
        }
        else
        {
          return _tinnitusFeature.FeaturePresets.Any(x => x.IsStimulusEnabled());
        }
      }
    }

    /// <summary>
    /// The handlers go on the shared mediator Instance, but only when the graph has a mediator;
    /// unbinding first prevents duplicate handlers.
    /// </summary>
    public void BindToTinnitusCuesMediator()
    {
      if (_tinnitusFeature == null)
      {
        return;
      }

      this.UnbindFromTinnitusCuesMediator();

      if (this.FittingGraphViewModel != null && this.FittingGraphViewModel.TinnitusCuesMediator != null)
      {
        TinnitusCuesMediator.Instance.HoveredIndexesChanged += TinnitusCuesMediator_HoveredIndexesChanged;
        TinnitusCuesMediator.Instance.SelectedIndexesChanged += TinnitusCuesMediator_SelectedIndexesChanged;
        TinnitusCuesMediator.Instance.SelectionCleared += TinnitusCuesMediator_SelectionCleared;
      }
    }

    public void UnbindFromTinnitusCuesMediator()
    {
      if (_tinnitusFeature == null)
      {
        return;
      }

      if (this.FittingGraphViewModel != null && this.FittingGraphViewModel.TinnitusCuesMediator != null)
      {
        TinnitusCuesMediator.Instance.HoveredIndexesChanged -= TinnitusCuesMediator_HoveredIndexesChanged;
        TinnitusCuesMediator.Instance.SelectedIndexesChanged -= TinnitusCuesMediator_SelectedIndexesChanged;
        TinnitusCuesMediator.Instance.SelectionCleared -= TinnitusCuesMediator_SelectionCleared;
      }
    }

    /// <summary>
    /// Compares by reference against the current memory's adjustments, so an adjustment from
    /// another memory matches no bar and nothing is updated.
    /// </summary>
    private void UpdateSingleBar(IAdjustment<int> adjustment)
    {
      if (_tinnitusFeature == null || Bars == null)
      {
        return;
      }

      for (int i = 0; i < Bars.Count; ++i)
      {
        if (GetBandAdjustment(this.CurrentMemoryIndexProvider.CurrentMemoryIndex, i) == adjustment)
        {
          UpdateSingleBar(i);
          return;
        }
      }
    }
    /// <summary>
    /// When the model input source resolves to a preset index, this refreshes the bar's geometry,
    /// modeled level and visibility. Otherwise every bar is hidden, not just bar idx.
    /// </summary>
    private void UpdateSingleBar(int idx)
    {
      if (_tinnitusFeature == null || Bars == null)
      {
        return;
      }

      if (this.FittingGraphViewModel.GetModelInputSource().ToOptionalPresetIndex() != null)
      {
        var adjustment = GetBandAdjustment(CurrentMemoryIndexProvider.CurrentMemoryIndex, idx);
        if (adjustment != null)
        {
          var channel = FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels[idx];
          double value = GetModeledBandValue(CurrentMemoryIndexProvider.CurrentMemoryIndex, idx);

          Bars[idx].FreqMin = channel.LowFrequency;
          Bars[idx].Width = channel.HighFrequency - channel.LowFrequency;
          Bars[idx].StimulusLevel = Math.Max(0, value);
          Bars[idx].IsVisible = adjustment.Enabled;
        }
      }
      else
      {
        foreach (var bar in Bars)
        {
          bar.IsVisible = false;
        }
      }
    }

    /// <summary>
    /// IsLegendVisible is raised afterwards because the first bar's visibility may have changed.
    /// </summary>
    private void UpdateAllBars()
    {
      if (Bars == null)
      {
        return;
      }

      for (int i = 0; i < Bars.Count; ++i)
      {
        UpdateSingleBar(i);
      }
      OnPropertyChanged(nameof(IsLegendVisible));
    }
    /// <summary>
    /// The order matters: the feature is fetched before the attach and bind calls, which return
    /// early on a null feature, and UpdateAllBars runs after the subscriptions exist.
    /// </summary>
    protected override void SetActive()
    {
      base.SetActive();

      if (FittingInstrument == null || FittingInstrument.VirtualHearingAid.IsComponentSupported<ITinnitusFeature>(false) == false)
      {
        return;
      }

      _currentMemoryIndexProvider.CurrentMemoryIndexChanged += this.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
      UpdateTinnitusFeatureAndService();
      AttachPresetEnvironmentChanged();
      AttachToStimulusEnabledChanged();
      BindToTinnitusCuesMediator();
      AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
      UpdateAllBars();



      // Both sides are watched, so a data change on either instrument refreshes this side's bars.
      LeftFI.FittingDataChanged += OnFittingDataChanged;
      RightFI.FittingDataChanged += OnFittingDataChanged;
    }    
    /// <summary>
    /// Mirrors SetActive, with the same early return, so subscriptions are removed only when they
    /// could have been added.
    /// </summary>
    protected override void SetInactive()
    {
      base.SetInactive();

      if (FittingInstrument == null || FittingInstrument.VirtualHearingAid.IsComponentSupported<ITinnitusFeature>(false) == false)
      {
        return;
      }

      _currentMemoryIndexProvider.CurrentMemoryIndexChanged -= this.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
      DetachPresetEnvironmentChanged();
      DetachFromStimulusEnabledChanged();
      UnbindFromTinnitusCuesMediator();
      DetachFromStimulusUpdatedEvents();

      LeftFI.FittingDataChanged -= OnFittingDataChanged;
      RightFI.FittingDataChanged -= OnFittingDataChanged;
    }
    private void OnFittingDataChanged(object sender, FittingDataChangedEventArgs e)
    {
      //In cases other than TinnitusFeature
      UpdateAllBars();
    }
    private void DetachFromStimulusEnabledChanged()
    {
      if (_tinnitusFeature != null)
      {
        foreach (var preset in _tinnitusFeature.FeaturePresets)
        {
          preset.TinnitusStimulusMode.PositionChanged -= IsStimulusEnabled_PositionChanged;
        }
      }
    }

    /// <summary>
    /// Removes the handler from all presets, then adds it only to the current memory's stimulus
    /// mode.
    /// </summary>
    private void AttachToStimulusEnabledChanged()
    {
      DetachFromStimulusEnabledChanged();

      if (_tinnitusFeature != null)
      {
        var preset = _tinnitusFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
        if (preset != null)
        {
          preset.TinnitusStimulusMode.PositionChanged += IsStimulusEnabled_PositionChanged;
        }
      }
    }

    private void IsStimulusEnabled_PositionChanged(object sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
    {
      UpdateAllBars();
    }

    /// <summary>
    /// Skips changes raised by the graph itself. SelectedIndexes is read as a mask indexed by bar
    /// position, and a null mask deselects every bar.
    /// </summary>
    private void TinnitusCuesMediator_SelectedIndexesChanged(object sender, TinnitusSelectionChangedEventArgs e)
    {
      if (e.Source == TinnitusSelectionChangedSource.Graph)
      {
        return;
      }

      if (Bars == null)
      {
        return;
      }

      for (int i = 0; i < Bars.Count; i++)
      {
        Bars[i].Selected = (this.FittingGraphViewModel.TinnitusCuesMediator.SelectedIndexes != null && this.FittingGraphViewModel.TinnitusCuesMediator.SelectedIndexes[i]);
      }
    }

    /// <summary>
    /// Hover follows the same mask rule as selection, with a null mask clearing every hover flag.
    /// </summary>
    private void TinnitusCuesMediator_HoveredIndexesChanged(object sender, EventArgs e)
    {
      if (Bars == null)
      {
        return;
      }

      for (int i = 0; i < Bars.Count; i++)
      {
        Bars[i].Hovered = (this.FittingGraphViewModel.TinnitusCuesMediator.HoveredIndexes != null && this.FittingGraphViewModel.TinnitusCuesMediator.HoveredIndexes[i]);
      }
    }
    private void TinnitusCuesMediator_SelectionCleared(object sender, EventArgs e)
    {
      // Like the other mediator handlers, this one checks for null Bars.
      if (Bars == null)
      {
        return;
      }

      for (int i = 0; i < Bars.Count; i++)
      {
        Bars[i].Selected = false;
      }
    }

    /// <summary>
    /// Every per-memory subscription is moved to the new memory before the refresh, so band edits
    /// in the old memory no longer reach this graph.
    /// </summary>
    private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
    {
      AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
      AttachToStimulusEnabledChanged();
      AttachPresetEnvironmentChanged();
      UpdateAllBars();
    }

    /// <summary>
    /// When the hearing aid has no environments feature, no subscription is made.
    /// </summary>
    private void AttachPresetEnvironmentChanged()
    {
      DetachPresetEnvironmentChanged();
      var feature = FittingInstrument.VirtualHearingAid?.GetComponent<IEnvironmentsFeature>();
      var preset = feature?.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex];
      if (preset != null)
      {
        preset.Environment.PositionChanged += Environment_PositionChanged;
      }
    }

    /// <summary>
    /// Only transitions into or out of Disabled trigger a re-subscribe and refresh; changes between
    /// two other environments are ignored.
    /// </summary>
    private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
    {
      if (e.OldPosition == EnvironmentName.Disabled || e.NewPosition == EnvironmentName.Disabled)
      {
        AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
        AttachToStimulusUpdatedEvents(_currentMemoryIndexProvider.CurrentMemoryIndex);
        UpdateAllBars();
      }
    }

    private void DetachPresetEnvironmentChanged()
    {
      var feature = FittingInstrument.VirtualHearingAid?.GetComponent<IEnvironmentsFeature>();
      if (feature != null)
      {
        feature.FeaturePresets.ForEach(preset => preset.Environment.PositionChanged -= Environment_PositionChanged);
      }
    }
    /// <summary>
    /// Null until SetVisibility runs; IsLegendVisibleInAnyMemory reads it.
    /// </summary>
    private bool? _isVisibleOverride = null;
    /// <summary>
    /// Returns without recording the override when the bars have not been built yet.
    /// </summary>
    public void SetVisibility(bool isVisible)
    {
      if (Bars == null)
      {
        return;
      }

      _isVisibleOverride = isVisible;

      foreach (var bar in Bars)
      {
        bar.IsVisible = isVisible;
      }
      OnPropertyChanged(nameof(IsLegendVisible));
      OnPropertyChanged(nameof(IsLegendVisibleInAnyMemory));
    }

    /// <summary>
    /// Runs once the container has set all imports, including Side. When the feature is missing,
    /// Bars stays null and every update method returns early.
    /// </summary>
    public void OnImportsSatisfied()
    {
      UpdateTinnitusFeatureAndService();
      if (_tinnitusFeature == null)
      {
        return;
      }

      CreateBars();
    }
  }
  /// <summary>
  /// Holds one bar's position, width, level and interaction flags for binding; each setter notifies
  /// the view only through SetProperty.
  /// </summary>
  public class TinnitusBarViewModel : PropertyChangedViewModel
  {

    private double _freqMin;
    public double FreqMin
    {
      get => _freqMin;
      set
      {
        SetProperty(ref _freqMin, value);
      }
    }

    private double _width;
    public double Width
    {
      get => _width;
      set
      {
        SetProperty(ref _width, value);
      }
    }

    private double _stimulusLevel;
    public double StimulusLevel
    {
      get => _stimulusLevel;
      set
      {
        // Stores the level rounded to a whole number, so 42.6 becomes 43. Height is announced even
        // when SetProperty found no change.
        SetProperty(ref _stimulusLevel, Math.Round(value, 0));
        OnPropertyChanged(nameof(Height));
      }
    }
    /// <summary>
    /// Height is the same rounded level, exposed under a second name for the view.
    /// </summary>
    public double Height => _stimulusLevel;

    private bool _selected;
    public bool Selected
    {
      get => _selected;
      set
      {
        SetProperty(ref _selected, value);
      }
    }

    private bool _hovered;
    public bool Hovered
    {
      get => _hovered;
      set
      {
        SetProperty(ref _hovered, value);
      }
    }

    private bool _isVisible;
    public bool IsVisible
    {
      get => _isVisible;
      set
      {
        SetProperty(ref _isVisible, value);
      }
    }

    /// <summary>
    /// Writes the fields directly, without change notifications, and rounds the level the same way
    /// the setter does.
    /// </summary>
    public TinnitusBarViewModel(double freqMin, double width, double stimulusLevel, bool isVisible)
    {
      _freqMin = freqMin;
      _width = width;
      _stimulusLevel = Math.Round(stimulusLevel, 0);
      _isVisible = isVisible;
    }
  }
}
