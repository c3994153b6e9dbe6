/*
 * Drives one side's fitting graph: it hands a back-reference to many of its imported child graph
 * view models and exposes computed display flags that XAML bindings read. The flags cover music
 * memory, a muted program, tinnitus with the microphone off, streaming and auto-acclimation
 * complete curves, and each is worked out from the instrument picked by Side. SetActive subscribes
 * to side, memory, undo, tinnitus and auto-acclimation events and SetInactive removes them, so the
 * two calls must come in pairs. The handlers only raise PropertyChanged so bindings re-read the
 * flags. The scroll and mouse-capture commands copy their value into OtherGraphViewModel so that
 * paired graphs move together.
 */
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels.REM;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FittingGraphs;

/// <summary>
/// NonShared makes MEF create a new instance for each import, so each side's graph keeps its own
/// scroll, capture and feature subscriptions.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class FittingGraphViewModel : FittingViewModel, IPartImportsSatisfiedNotification
{
  /// <summary>
  /// Cached by ActivateTinnitusFunctionality so that deactivation unsubscribes from the same
  /// feature object the handlers were added to; it is null while inactive, which makes
  /// SupportsInSituLabelForTinnitusScreen return false.
  /// </summary>
  private PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature _tinnitusFeature;
  private readonly DelegateCommand _scrollCommand;
  private double _scrollOffset;
  private readonly DelegateCommand _mouseCapturingElementCommand;
  private UIElement _mouseCapturingElement;
  private bool _useThickerHighlightedCurveStroke;
  /// <summary>
  /// 1.0 means segments that are not highlighted draw fully opaque until a caller lowers it.
  /// </summary>
  private double _nonHighlightedCurveSegmentOpacity = 1.0;
  private Tinnitus.ITinnitusCuesMediator _tinnitusCuesMediator;
  private FineTuning.IMusicCuesMediator _musicCuesMediator;
  private InSituAudiometerManager _inSituAudiometerManager;
  /// <summary>
  /// Null means no override; a Streaming value makes IsCurrentMemoryMusic false whatever memory is
  /// selected.
  /// </summary>
  private MecoModelInputSource? _overrideInputSource;
  private PRINOZO.VirtualFitting.Features.GainAcclimation.IGainAcclimationFeature _gainAccFeature;
  private bool _forceHideAutoAccCompleteCurves;

  [ImportingConstructor]
    public FittingGraphViewModel(IFittingViewModelContext vmContext) : base(vmContext)
    {
      this.FittingViewModelContext = vmContext;
      // Only a double parameter is acted on, and any other parameter is ignored; the offset is
      // written straight into the paired graph's property rather than through its command, so the
      // two graphs never call back into each other.
      this._scrollCommand = new DelegateCommand((Action<object>) (o =>
      {
        if (o is double scrollOffset)
        {
          this.ScrollOffset = scrollOffset;
          if (this.OtherGraphViewModel != null)
            this.OtherGraphViewModel.ScrollOffset = scrollOffset;
        }
    }));
      this._mouseCapturingElementCommand = new DelegateCommand((Action<object>) (o =>
      {
        // Any parameter that is not a UIElement, null included, clears the capture on this graph
        // and on the paired one.
        this.MouseCapturingElement = o is UIElement ? (UIElement) o : (UIElement) null;
        if (this.OtherGraphViewModel == null)
          return;
        this.OtherGraphViewModel.MouseCapturingElement = this.MouseCapturingElement;
    }));
    }

    /// <summary>
    /// GetInstrument indexes this context's Instruments by Side, so every instrument-based flag
    /// depends on it being set here.
    /// </summary>
    protected IFittingViewModelContext FittingViewModelContext { get; private set; }

    [Import]
    protected IMemoryEnvironmentProvider MemoryEnvironmentProvider { get; set; }

    [Import]
    protected ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

    /// <summary>
    /// Picks which instrument in the context this graph shows, and is also passed when binding to
    /// the audiometer manager.
    /// </summary>
    [Import]
    public FittingSide Side { get; set; }

    [Import]
    public ResponseCurveViewModel ResponseCurves { get; set; }

    [Import]
    public CompositeMeasurementsViewModel CompositeMeasurements { get; set; }

    [Import]
    public RMSViewModel RMSValue { get; set; }

    [Import]
    public AxisLabelViewModel AxisLabels { get; set; }

    [Import]
    public RealTimeViewModel RealTimeData { get; set; }

    [Import]
    public VerticalAxisRangeViewModel VerticalAxisRange { get; set; }

    [Import]
    public CurrentSettingsViewModel CurrentSettings { get; set; }

    [Import]
    public InputLevelsViewModel InputLevels { get; set; }

    [Import]
    public MulticurveViewModel Multicurves { get; set; }

    [Import]
    public TargetCurveViewModel TargetCurves { get; set; }

    [Import]
    public AudiogramCurveViewModel AudiogramCurves { get; set; }

    [Import]
    public FrequencyTranslationCurveViewModel FrequencyTranslationCurves { get; set; }

    [Import]
    public VerifyComfortGraphsViewModel VerifyComfort { get; set; }

    [Import]
    public DirectionalGraphIndicatorButtonViewModel DirectionalGraphIndicator { get; set; }

    [Import]
    public TinnitusGraphIndicatorButtonViewModel TinnitusGraphIndicator { get; set; }

    [Import]
    public AutoAccGraphIndicatorButtonViewModel AutoAccGraphIndicator { get; set; }

    [Import]
    public ExperienceLevelGraphIndicatorButtonViewModel ExperienceLevelGraphIndicator { get; set; }

    [Import]
    public CrosIndicatorViewModel CrosIndicator { get; set; }

    [Import]
    public WatermarkViewModel Watermarks { get; set; }

    [Import]
    public InputStimulusCurvesViewModel InputStimulusCurves { get; set; }

    [Import]
    public DeviceGainRegionViewModel DeviceGainRegion { get; set; }

    [Import]
    public ContextMenuViewModel ContextMenu { get; set; }

    [Import]
    public CautionRegionViewModel CautionRegion { get; set; }

    [Import]
    public AutomatedTestingViewModel AutomatedTesting { get; set; }

    [Import]
    public TinnitusBarsViewModel TinnitusBars { get; set; }

    [Import]
    public TinnitusWizardBarsViewModel TinnitusWizardBars { get; set; }

    [Import]
    public TinnitusWizardMDLBarsViewModel TinnitusWizardMDLs { get; set; }

    [Import]
    public TinnitusWizardMMLBarsViewModel TinnitusWizardMMLs { get; set; }

    /// <summary>
    /// CurrentGraphTypeProvider is not imported, so it must be assigned before either graph-type
    /// flag is read.
    /// </summary>
    public bool IsStandardFittingGraph => this.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.Standard;

    public bool IsTinnitusWizardGraph => this.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.TinnitusWizard;

    [Import]
    public MusicBarsViewModel MusicBars { get; set; }

    [Import]
    public AudiometerElementsViewModel AudiometerElementsViewModel { get; set; }

    [Import]
    public MaxStableGainGraphViewModel MaxStableGainGraphViewModel { get; set; }

    [Import]
    public AcousticModelUpdatedGraphViewModel AcousticModelUpdatedGraphViewModel { get; set; }

    public ICurrentGraphTypeProvider CurrentGraphTypeProvider { get; set; }

    /// <summary>
    /// The graph whose scroll offset and mouse capture mirror this one; null turns the mirroring
    /// off.
    /// </summary>
    public FittingGraphViewModel OtherGraphViewModel { get; set; }

    /// <summary>
    /// MEF calls this once all imports are set; the listed children get this instance as their
    /// FittingGraphViewModel, so each of those imports must be present or this throws.
    /// </summary>
    public virtual void OnImportsSatisfied()
    {
      this.VerticalAxisRange.FittingGraphViewModel = this;
      this.Multicurves.FittingGraphViewModel = this;
      this.RMSValue.FittingGraphViewModel = this;
      this.FrequencyTranslationCurves.FittingGraphViewModel = this;
      this.VerifyComfort.FittingGraphViewModel = this;
      this.ResponseCurves.FittingGraphViewModel = this;
      this.InputStimulusCurves.FittingGraphViewModel = this;
      this.DeviceGainRegion.FittingGraphViewModel = this;
      this.AutomatedTesting.FittingGraphViewModel = this;
      this.TinnitusGraphIndicator.FittingGraphViewModel = this;
      this.CrosIndicator.FittingGraphViewModel = this;
      this.TinnitusBars.FittingGraphViewModel = this;
      this.TinnitusWizardBars.FittingGraphViewModel = this;
      this.TinnitusWizardMDLs.FittingGraphViewModel = this;
      this.TinnitusWizardMMLs.FittingGraphViewModel = this;
      this.MusicBars.FittingGraphViewModel = this;
      this.AudiometerElementsViewModel.FittingGraphViewModel = this;
      this.MaxStableGainGraphViewModel.FittingGraphViewModel = this;
      this.AcousticModelUpdatedGraphViewModel.FittingGraphViewModel = this;
    }

    /// <summary>
    /// Besides subscribing, it raises the music-related flags at once, because the memory or side
    /// may have changed while no handlers were attached.
    /// </summary>
    protected override void SetActive()
    {
      base.SetActive();
      this.SideChanged += new EventHandler(this.CurrentSideProvider_CurrentSideChanged);
      this.MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += new EventHandler(this.MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged);
      this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += new EventHandler(this.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged);
      this.ActivateAutoAccFunctionality();
      this.ActivateTinnitusFunctionality();
      // The undo manager is a global instance; without the matching removal in SetInactive it
      // would keep this view model alive and keep raising its events.
      GlobalFittingData.Instance.UndoMgr.UndoStackChanged += new EventHandler(this.UndoMgrOnUndoStackChanged);
      this.OnPropertyChanged("IsCurrentMemoryMusic");
      this.OnPropertyChanged("CurveVisibilityOverrideForSpeechMappingInMusicMemory");
      this.MusicBars.RefreshMusicBarCollections();
    }

    protected override void SetInactive()
    {
      base.SetInactive();
      // Removing with a new delegate works because delegates compare equal by target and method.
      this.SideChanged -= new EventHandler(this.CurrentSideProvider_CurrentSideChanged);
      this.MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= new EventHandler(this.MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged);
      this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= new EventHandler(this.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged);
      this.DeactivateAutoAccFunctionality();
      this.DeactivateTinnitusFunctionality();
      GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= new EventHandler(this.UndoMgrOnUndoStackChanged);
    }

    /// <summary>
    /// An undo or redo can change any setting, so the flags that read instrument settings are
    /// re-raised.
    /// </summary>
    private void UndoMgrOnUndoStackChanged(object sender, EventArgs eventArgs)
    {
      this.OnPropertyChanged("ShowAutoAccCompleteCurves");
      this.OnPropertyChanged("IsTinnitusEnabledAndMicrophoneOff");
      this.OnPropertyChanged("IsCurrentProgramMuted");
    }

    private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
    {
      this.OnPropertyChanged("CurrentSide");
      this.OnPropertyChanged("IsCurrentMemoryMusic");
      this.OnPropertyChanged("CurveVisibilityOverrideForSpeechMappingInMusicMemory");
    }

    private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
    {
      this.OnPropertyChanged("IsCurrentMemoryMusic");
      this.OnPropertyChanged("CurveVisibilityOverrideForSpeechMappingInMusicMemory");
    }

    private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
    {
      this.OnPropertyChanged("IsCurrentMemoryMusic");
      this.OnPropertyChanged("CurveVisibilityOverrideForSpeechMappingInMusicMemory");
      this.OnPropertyChanged("IsTinnitusEnabledAndMicrophoneOff");
      this.OnPropertyChanged("IsCurrentProgramMuted");
    }

    /// <summary>
    /// Compares the environment of the preset chosen by PresetIndex with Mute, using
    /// StringEnumerationBase for the comparison.
    /// </summary>
    public bool IsCurrentProgramMuted => (StringEnumerationBase) PresetUtils.GetPresetEnvironment(this.GetInstrument().VirtualHearingAid, this.PresetIndex) == (StringEnumerationBase) EnvironmentName.Mute;

    /// <summary>
    /// Report mode reads the memory index provider; otherwise the instrument's current preset is
    /// used. Example: IsForReports true with CurrentMemoryIndex 2 gives 2 whatever preset the
    /// instrument is on.
    /// </summary>
    private int PresetIndex => !this.CurrentMemoryIndexProvider.IsForReports ? this.GetInstrument().CurrentPresetIndex : this.CurrentMemoryIndexProvider.CurrentMemoryIndex;

    public bool IsTinnitusEnabledAndMicrophoneOff
    {
      get
      {
        // No virtual hearing aid, or one without a tinnitus component, gives false.
        PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature component = this.GetInstrument().VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature>();
        if (component == null)
          return false;
        PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeaturePreset featurePreset = component.FeaturePresets[this.PresetIndex];
        // True only when the stimulus is on and the microphone-muted adjustment is set for the
        // selected preset.
        return featurePreset.IsStimulusEnabled() && featurePreset.IsMicrophoneMuted.Position;
      }
    }

    /// <summary>
    /// Subscribes the same handler to the stimulus-mode and microphone-muted adjustments of each
    /// editable preset, so a change in any of them refreshes IsTinnitusEnabledAndMicrophoneOff.
    /// </summary>
    private void ActivateTinnitusFunctionality()
    {
      IFittingInstrument instrument = this.GetInstrument();
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid virtualHearingAid = instrument.VirtualHearingAid;
      this._tinnitusFeature = virtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature>();
      if (this._tinnitusFeature != null)
      {
        // A null CloudInformation counts as not ready to load custom presets when the editable
        // preset list is built.
        foreach (int index in PresetUtils.GetAllEditablePresets(instrument.CloudInformation?.IsReadyToLoadCustomPresets ?? false, virtualHearingAid))
        {
          PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeaturePreset featurePreset = this._tinnitusFeature.FeaturePresets[index];
          featurePreset.TinnitusStimulusMode.PositionChanged += new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.Features.Tinnitus.TinnitusStimulusMode>>(this.TinnitusAdjustment_PositionChanged);
          featurePreset.IsMicrophoneMuted.PositionChanged += new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool>>(this.TinnitusAdjustment_PositionChanged);
        }
      }
      // Raised even when there is no tinnitus feature, so bindings fall back to false.
      this.OnPropertyChanged("IsTinnitusEnabledAndMicrophoneOff");
    }

    private void DeactivateTinnitusFunctionality()
    {
      if (this._tinnitusFeature != null)
      {
        IFittingInstrument instrument = this.GetInstrument();
        // The preset list is rebuilt here from the current instrument state, using the same rule
        // as activation.
        foreach (int index in PresetUtils.GetAllEditablePresets(instrument.CloudInformation?.IsReadyToLoadCustomPresets ?? false, instrument.VirtualHearingAid))
        {
          PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeaturePreset featurePreset = this._tinnitusFeature.FeaturePresets[index];
          featurePreset.TinnitusStimulusMode.PositionChanged -= new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.Features.Tinnitus.TinnitusStimulusMode>>(this.TinnitusAdjustment_PositionChanged);
          featurePreset.IsMicrophoneMuted.PositionChanged -= new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool>>(this.TinnitusAdjustment_PositionChanged);
        }
      }
      // Cleared after unsubscribing so a later activation caches the feature afresh.
      this._tinnitusFeature = (PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature) null;
    }

    /// <summary>
    /// The parameter is the common base type of both event args, so this one method can handle both
    /// the enum and the bool position-changed events.
    /// </summary>
    private void TinnitusAdjustment_PositionChanged(
      object sender,
      PRINOZO.VirtualFitting.Features.Framework.Adjustments.AdjustmentChangedEventArgs e)
    {
      this.OnPropertyChanged("IsTinnitusEnabledAndMicrophoneOff");
    }

    public ICommand ScrollCommand => (ICommand) this._scrollCommand;

    public double ScrollOffset
    {
      get => this._scrollOffset;
      set => this.SetProperty<double>(ref this._scrollOffset, value, "ScrollOffset");
    }

    public ICommand MouseCapturingElementCommand => (ICommand) this._mouseCapturingElementCommand;

    public UIElement MouseCapturingElement
    {
      get => this._mouseCapturingElement;
      set => this.SetProperty<UIElement>(ref this._mouseCapturingElement, value, nameof (MouseCapturingElement));
    }

    public bool UseThickerHighlightedCurveStroke
    {
      get => this._useThickerHighlightedCurveStroke;
      set => this.SetProperty<bool>(ref this._useThickerHighlightedCurveStroke, value, nameof (UseThickerHighlightedCurveStroke));
    }

    public double NonHighlightedCurveSegmentOpacity
    {
      get => this._nonHighlightedCurveSegmentOpacity;
      set => this.SetProperty<double>(ref this._nonHighlightedCurveSegmentOpacity, value, nameof (NonHighlightedCurveSegmentOpacity));
    }

    /// <summary>
    /// The field is stored before the four bar view models bind, so they see the new mediator when
    /// they bind; no PropertyChanged is raised for it.
    /// </summary>
    public Tinnitus.ITinnitusCuesMediator TinnitusCuesMediator
    {
      get => this._tinnitusCuesMediator;
      set
      {
        this._tinnitusCuesMediator = value;
        this.TinnitusBars.BindToTinnitusCuesMediator();
        this.TinnitusWizardBars.BindToTinnitusCuesMediator();
        this.TinnitusWizardMDLs.BindToTinnitusCuesMediator();
        this.TinnitusWizardMMLs.BindToTinnitusCuesMediator();
      }
    }

    /// <summary>
    /// Stored first so MusicBars binds to the new mediator rather than the old one.
    /// </summary>
    public FineTuning.IMusicCuesMediator MusicCuesMediator
    {
      get => this._musicCuesMediator;
      set
      {
        this._musicCuesMediator = value;
        this.MusicBars.BindToMusicCuesMediator();
      }
    }

    public InSituAudiometerManager InSituAudiometerManager
    {
      get => this._inSituAudiometerManager;
      set
      {
        // The child unbinds while the old manager is still stored and binds after the new one is
        // set, so it never stays attached to a replaced manager.
        this.AudiometerElementsViewModel.UnbindFromAudiometerManager();
        this._inSituAudiometerManager = value;
        this.AudiometerElementsViewModel.BindToAudiometerManager(this.Side);
      }
    }

    public InSituAudiometerManager OppositeInSituAudiometerManager { get; set; }

    private IFittingInstrument GetInstrument() => this.FittingViewModelContext.Instruments[this.Side];

    /// <summary>
    /// Stores the override, passes it to the target curves and current settings, and re-raises the
    /// flags that read it; passing null clears the override.
    /// </summary>
    public void OverrideModelInputSource(MecoModelInputSource? inputSource)
    {
      this._overrideInputSource = inputSource;
      this.TargetCurves.OverrideModelInputSource(inputSource);
      this.CurrentSettings.OverrideModelInputSource(inputSource);
      this.OnPropertyChanged("IsCurrentMemoryMusic");
      this.OnPropertyChanged("CurveVisibilityOverrideForSpeechMappingInMusicMemory");
      this.OnPropertyChanged("IsStreaming");
    }

    /// <summary>
    /// The override wins. Without one, the memory index provider's index is converted, whether or
    /// not it is in report mode, and the instrument's preset index is used only when that provider
    /// is null. Example: no override and provider index 3 gives 3.ToMecoModelInputSource().
    /// </summary>
    public MecoModelInputSource GetModelInputSource() => this._overrideInputSource ?? this.CurrentMemoryIndexProvider?.CurrentMemoryIndex.ToMecoModelInputSource() ?? this.GetInstrument().CurrentPresetIndex.ToMecoModelInputSource();

    /// <summary>
    /// Reads only the override field and ignores the selected memory.
    /// </summary>
    public bool IsStreaming => this._overrideInputSource.GetValueOrDefault() == MecoModelInputSource.Streaming;

    /// <summary>
    /// Events are hooked only when the automatic acclimation part exists; otherwise the flag is
    /// just refreshed and stays false.
    /// </summary>
    private void ActivateAutoAccFunctionality()
    {
      this._gainAccFeature = this.GetInstrument().VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.GainAcclimation.IGainAcclimationFeature>();
      if (this._gainAccFeature?.AutomaticGainAcclimation != null)
      {
        this._gainAccFeature.AutomaticGainAcclimation.IsEnabled.PositionChanged += new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool>>(this.AutoAcc_StateChanged);
        this._gainAccFeature.AutomaticGainAcclimation.IsPaused.PositionChanged += new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool>>(this.AutoAcc_StateChanged);
        // Any user preference change re-evaluates the flag, because one of its inputs is a stored
        // preference.
        UserPreferencesManagerProxy.Manager.UserPreferenceChanged += new ProFit.Framework.Preferences.UserPreferences.UserPreferencesManager.UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
      }
      this.OnPropertyChanged("ShowAutoAccCompleteCurves");
    }

    private void DeactivateAutoAccFunctionality()
    {
      if (this._gainAccFeature?.AutomaticGainAcclimation != null)
      {
        this._gainAccFeature.AutomaticGainAcclimation.IsEnabled.PositionChanged -= new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool>>(this.AutoAcc_StateChanged);
        this._gainAccFeature.AutomaticGainAcclimation.IsPaused.PositionChanged -= new EventHandler<PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool>>(this.AutoAcc_StateChanged);
        UserPreferencesManagerProxy.Manager.UserPreferenceChanged -= new ProFit.Framework.Preferences.UserPreferences.UserPreferencesManager.UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
      }
      this._gainAccFeature = (PRINOZO.VirtualFitting.Features.GainAcclimation.IGainAcclimationFeature) null;
    }

    /// <summary>
    /// All three must hold: not force-hidden, the alternative-curve preference on, and the feature
    /// in automatic mode. Example: the preference on and automatic mode, but
    /// ForceHideAutoAccCompleteCurves true, gives false.
    /// </summary>
    public bool ShowAutoAccCompleteCurves => !this.ForceHideAutoAccCompleteCurves && UserPreferencesManagerProxy.Manager.GetBoolPreference(ProFit.Framework.Preferences.UserPreferences.UserPreference.EnableAutoAcclimatizationAltCurveMode) && (this._gainAccFeature?.IsInAutomaticMode ?? false);

    public bool ForceHideAutoAccCompleteCurves
    {
      get => this._forceHideAutoAccCompleteCurves;
      set
      {
        // SetProperty reports whether the value changed; the dependent flag is raised only in that
        // case.
        if (!this.SetProperty<bool>(ref this._forceHideAutoAccCompleteCurves, value, nameof (ForceHideAutoAccCompleteCurves)))
          return;
        this.OnPropertyChanged("ShowAutoAccCompleteCurves");
      }
    }

    /// <summary>
    /// False hides the speech-mapping curves while a music memory is selected; null leaves their
    /// visibility to other bindings.
    /// </summary>
    public bool? CurveVisibilityOverrideForSpeechMappingInMusicMemory => this.IsCurrentMemoryMusic ? new bool?(false) : new bool?();

    /// <summary>
    /// Both IsEnabled and IsPaused feed IsInAutomaticMode, so either change re-raises the flag.
    /// </summary>
    private void AutoAcc_StateChanged(
      object sender,
      PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool> e)
    {
      this.OnPropertyChanged("ShowAutoAccCompleteCurves");
    }

    private void OnUserPreferenceChanged(
      ProFit.Framework.Preferences.UserPreferences.UserPreference changedPreference)
    {
      this.OnPropertyChanged("ShowAutoAccCompleteCurves");
    }

    /// <summary>
    /// A streaming override returns false first; otherwise the environment of the selected preset
    /// is compared with Music.
    /// </summary>
    public bool IsCurrentMemoryMusic
    {
      get
      {
        MecoModelInputSource? overrideInputSource = this._overrideInputSource;
        MecoModelInputSource mecoModelInputSource = MecoModelInputSource.Streaming;
        if (overrideInputSource.GetValueOrDefault() == mecoModelInputSource & overrideInputSource.HasValue)
          return false;
        IFittingInstrument instrument = this.GetInstrument();
        // Same preset choice as PresetIndex: the memory index in report mode, otherwise the
        // instrument's current preset.
        int presetIndex = !this.CurrentMemoryIndexProvider.IsForReports ? instrument.CurrentPresetIndex : this.CurrentMemoryIndexProvider.CurrentMemoryIndex;
        PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid virtualHearingAid = instrument.VirtualHearingAid;
        EnvironmentName environment;
        if (virtualHearingAid == null)
        {
          environment = (EnvironmentName) null;
        }
        else
        {
          PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature component = virtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>();
          if (component == null)
          {
            environment = (EnvironmentName) null;
          }
          else
          {
            PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeaturePreset environmentsFeaturePreset = component.FeaturePresets[presetIndex];
            // A missing hearing aid, environments component or preset leaves environment null, and
            // a null environment never counts as Music.
            environment = environmentsFeaturePreset == null ? (EnvironmentName) null : environmentsFeaturePreset.Environment.Position;
          }
        }
        return (StringEnumerationBase) environment == (StringEnumerationBase) EnvironmentName.Music;
      }
    }

    /// <summary>
    /// Checks only preset 0's stimulus-mode map for the audiogram-shaped position; without a cached
    /// tinnitus feature, or with a null stimulus mode, the result is false.
    /// </summary>
    public bool SupportsInSituLabelForTinnitusScreen => this._tinnitusFeature?.FeaturePresets[0].TinnitusStimulusMode?.PositionMap.ContainsPosition(PRINOZO.VirtualFitting.Features.Tinnitus.TinnitusStimulusMode.AudiogramShaped) ?? false;
  }
