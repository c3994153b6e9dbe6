/*
 * Drives the global indicator settings screen, which has three binaural adjustments (automatic
 * level change, voice language and LED enable), a tone and a speech global indicator group, and
 * two filtered lists of composite indicators used for navigation. SetActive rebuilds the lists,
 * turns both groups on and subscribes to three events: per-side voice-language position changes,
 * per-side device communication-task changes and each composite indicator's availability change.
 * SetInactive turns the groups off and removes the same handlers, so the two methods must stay
 * paired. The lists are rebuilt under a lock that WPF also takes when it reads them. A new
 * voice-language choice goes through ShouldCancelLanguageChange, which may run a mismatch check on
 * each device and ask the user before applying the choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using static ProFitStringEnums.ProFitStringKeys;
using static ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustment;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Indicators;

/// <summary>
/// NonShared gives every import its own instance. Dispose only releases the two indicator groups.
/// </summary>
[Export] [PartCreationPolicy(CreationPolicy.NonShared)]
public class GlobalIndicatorContainerViewModel : AdjustmentFittingViewModel, IDisposable {
    /// <summary>
    /// Filled only by RefreshCompositeIndicatorViewModelCollections and exposed read-only through
    /// CompositeIndicatorViewModelsWithTone. The speech list below follows the same rule.
    /// </summary>
    private readonly ObservableCollectionEx<CompositeIndicatorViewModel> _compositeIndicatorViewModelsWithTone 
        = new ObservableCollectionEx<CompositeIndicatorViewModel>();
    private readonly ObservableCollectionEx<CompositeIndicatorViewModel> _compositeIndicatorViewModelsWithSpeech 
        = new ObservableCollectionEx<CompositeIndicatorViewModel>();
    /// <summary>
    /// This one lock guards both lists. The refresh method holds it while clearing and refilling,
    /// and WPF takes it through the synchronization set up in the constructor.
    /// </summary>
    private readonly object _collectionsLock = new object();

    [ImportingConstructor]
    public GlobalIndicatorContainerViewModel(GlobalIndicatorGroupViewModelFactory globalIndicatorGroupViewModelFactory, CompositeIndicatorContainerViewModel compositeIndicatorContainerViewModel, IFittingViewModelContext context) : base(context) {
        // The two groups differ only in style category. In the factory, the category also selects
        // their header, help and tracking strings.
        ToneGlobalIndicator = globalIndicatorGroupViewModelFactory.Create(IndicatorStyleCategory.Tone);
        SpeechGlobalIndicator = globalIndicatorGroupViewModelFactory.Create(IndicatorStyleCategory.Speech);
        CompositeIndicatorContainerViewModel = compositeIndicatorContainerViewModel;
        NavigateToCompositeIndicatorViewModelCommand = new DelegateCommand(ExecuteNavigateToCompositeIndicatorViewModelCommand);
        
        // With synchronization enabled, bindings read these collections under _collectionsLock, so
        // a view never enumerates a list while it is half cleared.
        BindingOperations.EnableCollectionSynchronization(_compositeIndicatorViewModelsWithTone, _collectionsLock);
        BindingOperations.EnableCollectionSynchronization(_compositeIndicatorViewModelsWithSpeech, _collectionsLock);
    }

    protected override void SetActive() {
        base.SetActive();

        // The lists are rebuilt before any handler is attached, so the view shows the current
        // availability as soon as it becomes active.
        RefreshCompositeIndicatorViewModelCollections();
        ToneGlobalIndicator.IsActive = true;
        SpeechGlobalIndicator.IsActive = true;

        // The voice-language adjustment is null for a side whose instrument has no hearing aid or
        // indicators feature, so it is subscribed only when present. The device-model event is
        // subscribed regardless.
        foreach (var singleSide in SupportedSide.GetSingleDormerex2SideIterator()) {
            var voiceLanguageAdjustment = GetVoiceLanguageAdjustment(singleSide);

            if (voiceLanguageAdjustment != null) {
                voiceLanguageAdjustment.PositionChanged += SpeechLanguageAdjustment_PositionChanged;
            }

            ViewModelContext.GetAFittingInstrument().CommServices
                .CommunicationsManager.GetDeviceModel(singleSide).IndicatorCommunicationsTaskInProgressChanged += OnIndicatorCommunicationsTaskInProgressChanged;
        }

        // Any change in a composite indicator's availability rebuilds both lists through
        // CompositeIndicatorViewModel_AvailabilityChanged.
        foreach (var compositeIndicatorViewModel in CompositeIndicatorContainerViewModel.CompositeIndicators) {
            compositeIndicatorViewModel.AvailabilityChanged += CompositeIndicatorViewModel_AvailabilityChanged;
        }
    }

    /// <summary>
    /// Mirrors SetActive handler for handler. If one side of a pair is dropped, a handler stays
    /// attached after deactivation or fires twice after the next activation.
    /// </summary>
    protected override void SetInactive() {
        base.SetInactive();

        ToneGlobalIndicator.IsActive = false;
        SpeechGlobalIndicator.IsActive = false;

        foreach (var singleSide in SupportedSide.GetSingleDormerex2SideIterator()) {
            var voiceLanguageAdjustment = GetVoiceLanguageAdjustment(singleSide);

            if (voiceLanguageAdjustment != null) {
                voiceLanguageAdjustment.PositionChanged -= SpeechLanguageAdjustment_PositionChanged;
            }

            ViewModelContext.GetAFittingInstrument().CommServices
                .CommunicationsManager.GetDeviceModel(singleSide).IndicatorCommunicationsTaskInProgressChanged -= OnIndicatorCommunicationsTaskInProgressChanged;
        }

        foreach (var compositeIndicatorViewModel in CompositeIndicatorContainerViewModel.CompositeIndicators) {
            compositeIndicatorViewModel.AvailabilityChanged -= CompositeIndicatorViewModel_AvailabilityChanged;
        }
    }

    /// <summary>
    /// Each RefreshAdjustmentViewModel call takes the current view model, a factory and a getter
    /// for each instrument, and its result is stored back. The setters are plain auto-properties
    /// that raise nothing, so the three names are announced by hand afterwards.
    /// </summary>
    protected override void RefreshAdjustmentViewModels()
    {
        base.RefreshAdjustmentViewModels();
        EnabledLevelChangeViewModel = this.RefreshAdjustmentViewModel(
            EnabledLevelChangeViewModel,
            new BooleanAdjustmentViewModelFactory(),
            GetEnabledLevelChangeAdjustment
        );
        VoiceLanguageViewModel = this.RefreshAdjustmentViewModel(
            VoiceLanguageViewModel,
            new IndicatorLanguageViewModelFactory(),
            GetVoiceLanguageAdjustment
        );
        IsLedEnabledViewModel = this.RefreshAdjustmentViewModel(
            IsLedEnabledViewModel,
            new BooleanAdjustmentViewModelFactory(),
            GetIsLedEnabledAdjustment
        );
        OnPropertyChanged("EnabledLevelChangeViewModel");
        OnPropertyChanged("VoiceLanguageViewModel");
        OnPropertyChanged("IsLedEnabledViewModel");
    }

    public BinauralBooleanAdjustmentCompositeViewModel EnabledLevelChangeViewModel { get; private set; }
    public BinauralOptionAdjustmentCompositeViewModel VoiceLanguageViewModel { get; private set; }
    public IndicatorGroupViewModel ToneGlobalIndicator { get; }
    public IndicatorGroupViewModel SpeechGlobalIndicator { get; }
    public BinauralBooleanAdjustmentCompositeViewModel IsLedEnabledViewModel { get; private set;  }

    /// <summary>
    /// Computed on every read and true when the device model of any single side reports an
    /// indicator task in progress. OnIndicatorCommunicationsTaskInProgressChanged raises the
    /// notification that makes bindings read it again.
    /// </summary>
    public bool IndicatorCommunicationsTaskInProgress {
        get { return SupportedSide.GetSingleDormerex2SideIterator().Any(singleSide => ViewModelContext.GetAFittingInstrument().CommServices.CommunicationsManager.GetDeviceModel(singleSide).IndicatorCommunicationsTaskInProgress); }
    }

    /// <summary>
    /// Public delegate field, invoked by the navigation command with the IndicatorGroup as sender
    /// and EventArgs.Empty.
    /// </summary>
    public EventHandler RequestNavigationToCompositeIndicatorView;

    public CompositeIndicatorContainerViewModel CompositeIndicatorContainerViewModel { get; }
    public IEnumerable<CompositeIndicatorViewModel> CompositeIndicatorViewModelsWithTone
    {
        get { return _compositeIndicatorViewModelsWithTone; }
    }
    public IEnumerable<CompositeIndicatorViewModel> CompositeIndicatorViewModelsWithSpeech
    {
        get { return _compositeIndicatorViewModelsWithSpeech; }
    }

    public ICommand NavigateToCompositeIndicatorViewModelCommand { get; }

    /// <summary>
    /// Applies the choice or asks first; it returns nothing. It returns without setting anything
    /// when every included instrument already has the position. It applies directly when no
    /// instrument is Live or the choice is None. It also applies directly when every device's
    /// mismatch check reports no update needed. Otherwise it shows an OK/Cancel warning.
    /// </summary>
    internal void ShouldCancelLanguageChange(NGIOptionAdjustmentChoice<IndicatorSpeechLanguage> newChoice) {
        if (Instruments.Where(fi => SupportedSide.IsSideIncluded(fi.Side)).All(fi => fi.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.SpeechLanguageAdjustment.Position == newChoice.Position)) {
            // If all Instruments already have this indicator language, clearly they have already downloaded it so we don't need a warning dialog box. Additionally, in MIA, if there are mixed tabs, the language adjustment may not exist on the side on the main screen.
            return;
        }

        // FirstOrDefault returns null only when no instrument has a Live source.
        if (Instruments.FirstOrDefault(fi => fi.Source == FittingInstrumentSource.Live) is null || newChoice.Position == IndicatorSpeechLanguage.None) {
            // The user is either in Offline Fitting (where we assume they know what they are doing) or changing the language back to None, so we should just allow the change without a warning.
            (VoiceLanguageViewModel.ActiveAdjustment as NGIOptionAdjustmentViewModel<IndicatorSpeechLanguage>).SelectedChoice = newChoice;
            return;
        }

        // One TaskCheckForVoiceIndicatorMismatch is run per device model seen from SupportedSide,
        // and its flag is read as soon as ExecuteTask returns. All stops at the first device that
        // needs an update, so devices after it are not checked.
        var voiceIndicatorDoNotExist = FittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.DeviceModels
            .ViewFrom(SupportedSide).All(deviceModel => {
                var taskCheckForVoiceIndicatorMismatch = new TaskCheckForVoiceIndicatorMismatch(deviceModel.Side, newChoice.Position);
                FittingDataManager.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(taskCheckForVoiceIndicatorMismatch);
                return !taskCheckForVoiceIndicatorMismatch.DoVoiceIndicatorsRequireUpdate;
            });

        if (voiceIndicatorDoNotExist) {
            // The target instrument already has the selected language's voice indicators, and they match this device.  We can make the change without a reminder.
            (VoiceLanguageViewModel.ActiveAdjustment as NGIOptionAdjustmentViewModel<IndicatorSpeechLanguage>).SelectedChoice = newChoice;
            return;
        }

        // The message names the chosen language and depends on SupportedSide, as built by
        // BuildIndicatorDowloadDialogMessage.
        var result = SimpleCustomWpfMessageBox.Show(BuildIndicatorDowloadDialogMessage(newChoice.Name, SupportedSide),
                                                    UITranslator.GetString(INDICATOR_DOWNLOAD_WARNING_CAPTION),
                                                    MessageBoxButtons.OKCancel,
                                                    CustomMessageBoxIcon.Information);

        // For any result but OK, nothing is assigned. Re-raising the change for
        // VoiceLanguageViewModel makes the bound selector read the unchanged choice again, which
        // moves it back off the rejected option.
        if (!result.Equals(CustomMessageBoxResult.OK)) {
            OnPropertyChanged("VoiceLanguageViewModel");
        } else {
            (VoiceLanguageViewModel.ActiveAdjustment as NGIOptionAdjustmentViewModel<IndicatorSpeechLanguage>).SelectedChoice = newChoice;
        }
    }

    /// <summary>
    /// Clears and refills both lists from CompositeIndicators, skipping those
    /// IsCompositeIndicatorAvailable rejects. An indicator can land in both lists. Example: a
    /// Dynamic indicator with both tone and speech, whose tone is not truly enabled, goes to the
    /// speech list only.
    /// </summary>
    public void RefreshCompositeIndicatorViewModelCollections() {
        lock (_collectionsLock) {
        // Change notifications are suppressed for the Clear and the Adds and switched back on once
        // both lists are filled.
        _compositeIndicatorViewModelsWithTone.SupressNotification = true;
        _compositeIndicatorViewModelsWithSpeech.SupressNotification = true;

        _compositeIndicatorViewModelsWithTone.Clear();
        _compositeIndicatorViewModelsWithSpeech.Clear();

        foreach (var compositeIndicatorViewModel in CompositeIndicatorContainerViewModel.CompositeIndicators) {
            if (!IsCompositeIndicatorAvailable(compositeIndicatorViewModel)) continue;
  
            // A non-Dynamic indicator with any tone always enters the tone list. A Dynamic one
            // enters it only if tone is truly enabled for it.
            if (compositeIndicatorViewModel.AnyIndicatorIsTone) {
                // Dynamic source used with either no content settings or contents set is only available for speech
                if (compositeIndicatorViewModel.IndicatorGroup != IndicatorGroup.Dynamic ||
                    compositeIndicatorViewModel.AreUnderlyingIndicatorsTrulyEnabledForIndicatorStyleCategory(IndicatorStyleCategory.Tone)) {
                    _compositeIndicatorViewModelsWithTone.Add(compositeIndicatorViewModel);
                }
            }  
            if (compositeIndicatorViewModel.AnyIndicatorIsSpeech) {
                _compositeIndicatorViewModelsWithSpeech.Add(compositeIndicatorViewModel);
            }
        }

        _compositeIndicatorViewModelsWithTone.SupressNotification = false;
        _compositeIndicatorViewModelsWithSpeech.SupressNotification = false;
        }
    }

    private void CompositeIndicatorViewModel_AvailabilityChanged(object sender, EventArgs args) {
        RefreshCompositeIndicatorViewModelCollections();
    }

    /// <summary>
    /// Both lists are rebuilt for the new side before the base class handles the side change.
    /// </summary>
    protected override void OnSideChanged(EventArgs e) {
        RefreshCompositeIndicatorViewModelCollections();
        base.OnSideChanged(e);
    }

    /// <summary>
    /// Rejects indicators available only on the left, and force-enableable multi-indicators that
    /// are not force-enabled. Every other indicator is accepted, including one available on the
    /// right or on both sides.
    /// </summary>
    private bool IsCompositeIndicatorAvailable(CompositeIndicatorViewModel compositeIndicatorViewModel) {
        if (compositeIndicatorViewModel.AvailableSide == FittingSide.Left) {
            // Left Only indicators cannot be trusted - won't show up on reports, cannot be changed from multibundle, etc.
            return false;
        }

        // They need to be enabled.
        if (compositeIndicatorViewModel is CanBeForceEnabledCompositeMultiIndicatorViewModel castVm && !castVm.IsForceEnabled) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// If the hearing aid or the indicators feature is missing, a null adjustment is passed on. The
    /// undo text uses the IncreaseDecreaseWithColon format, not reversed.
    /// </summary>
    private AdjustmentInfo<bool> GetEnabledLevelChangeAdjustment(IFittingInstrument fi)
    {
        return CreateAdjustmentInfo(fi.VirtualHearingAid?
            .GetComponent<IIndicatorsFeature>()?.AutomaticLevelChangeEnabledAdjustment,
            new AdjustmentUndoTextInfo(UITranslator.GetString(INDICATOR_AUTO_LEVEL_CHANGE_SETTING),
                isReversed: false,
                undoTextType: UndoTextTypeOption.IncreaseDecreaseWithColon),
            SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(GlobalIndicatorsEnableLevelChange)
        );
    }

    /// <summary>
    /// Like the other getters, with no hearing aid or no indicators feature a null adjustment is
    /// passed to CreateAdjustmentInfo.
    /// </summary>
    private AdjustmentInfo<IndicatorSpeechLanguage> GetVoiceLanguageAdjustment(IFittingInstrument fi)
    {
        return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.SpeechLanguageAdjustment,
            new AdjustmentUndoTextInfo(UITranslator.GetString(INDICATOR_VOICE_LANGUAGE_SETTING),
                isReversed: false,
                undoTextType: UndoTextTypeOption.IncreaseDecrease),
            SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(GlobalIndicatorsVoiceLanguage)
        );
}

    /// <summary>
    /// Same pattern as the other getters, but the undo text uses the EnableDisable wording.
    /// </summary>
    private AdjustmentInfo<bool> GetIsLedEnabledAdjustment(IFittingInstrument fi)
    {
        return CreateAdjustmentInfo(fi.VirtualHearingAid?
                .GetComponent<IIndicatorsFeature>()?.IsLedEnabled,
            new AdjustmentUndoTextInfo(UITranslator.GetString(INDICATOR_LEDS_ENABLED_SETTING),
                isReversed: false,
                undoTextType: UndoTextTypeOption.EnableDisable),
            SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(GlobalIndicatorsLedsEnabled)
        );
    }

    /// <summary>
    /// Looks up the instrument for the side and unwraps its adjustment. The null-conditional yields
    /// null when no AdjustmentInfo comes back, which the subscribe and unsubscribe loops check for.
    /// </summary>
    private IAdjustment<IndicatorSpeechLanguage> GetVoiceLanguageAdjustment(Side side) {
        return GetVoiceLanguageAdjustment(GetInstrument(side))?.Adjustment;
    }

    /// <summary>
    /// Records a tracking action on every position change of either side's language adjustment
    /// while the screen is active.
    /// </summary>
    private void SpeechLanguageAdjustment_PositionChanged(object sender, EventArgs e) {
        TrackData.TrackIndicatorScreenAction("Indicator Voice Language Selected", "SpeechLanguageAdjustment");
    }

    private void OnIndicatorCommunicationsTaskInProgressChanged(object sender, EventArgs e) {
        OnPropertyChanged(nameof(IndicatorCommunicationsTaskInProgress));
    }

    /// <summary>
    /// Only an IndicatorGroup parameter triggers navigation. Any other parameter, including null,
    /// is ignored.
    /// </summary>
    private void ExecuteNavigateToCompositeIndicatorViewModelCommand(object obj) {
        if (obj is IndicatorGroup indicatorGroupData) {
            RequestNavigationToCompositeIndicatorView(indicatorGroupData, EventArgs.Empty);
        }
    }

    /// <summary>
    /// For a single side, the format gets the language name as {0} and one of the two side strings
    /// as {1}. For binaural, it gets only the name. The follow-up text is then added after two
    /// spaces.
    /// </summary>
    private string BuildIndicatorDowloadDialogMessage(string positionString, FittingSide side) {
        string text;
        if (side != FittingSide.Binaural) {
            var sideString = side == FittingSide.Left ? UITranslator.GetString(RIGHT_CAPS) : UITranslator.GetString(LEFT_CAPS);
            text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                 UITranslator.GetString(INDICATOR_DOWNLOAD_WARNING_SINGLE_SIDE_MESSAGE),
                                 positionString,
                                 sideString);
        } else {
            text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                 UITranslator.GetString(INDICATOR_DOWNLOAD_WARNING_MESSAGE),
                                 positionString);
        }

        text += "  " + UITranslator.GetString(INDICATOR_DOWNLOAD_WARNING_FOLLOWING_MESSAGE);
        return text;
    }

    /// <summary>
    /// Releases only the two indicator groups. Event handlers are removed in SetInactive, not here.
    /// </summary>
    public void Dispose()
    {
        ToneGlobalIndicator.AttemptDispose();
        SpeechGlobalIndicator.AttemptDispose();
    }

    /// <summary>
    /// Keeps the base factory's behaviour and only changes the order in which the language choices
    /// are listed.
    /// </summary>
    private class IndicatorLanguageViewModelFactory : VisibilityEnabledOptionAdjustmentViewModelFactory<IndicatorSpeechLanguage>
    {
        protected override IEnumerable<NGIOptionAdjustmentChoice<IndicatorSpeechLanguage>> SortChoices(
            IEnumerable<NGIOptionAdjustmentChoice<IndicatorSpeechLanguage>> choices)
        {
            return choices.OrderBy(x => x, new IndicatorLanguageComparer());
        }

        private class IndicatorLanguageComparer : Comparer<NGIOptionAdjustmentChoice<IndicatorSpeechLanguage>>
        {
            /// <summary>
            /// None sorts before everything, and other choices sort by Name using culture-aware
            /// string comparison. Example: choices named "B", "None" and "A", where "None" holds
            /// the None position, order as None, A, B. Equal positions return 0 before any name is
            /// compared.
            /// </summary>
            public override int Compare(NGIOptionAdjustmentChoice<IndicatorSpeechLanguage> x,
                NGIOptionAdjustmentChoice<IndicatorSpeechLanguage> y)
            {
                if (x.Position == y.Position)
                {
                    return 0;
                }
                if (x.Position == IndicatorSpeechLanguage.None)
                {
                    return -1;
                }
                if (y.Position == IndicatorSpeechLanguage.None)
                {
                    return 1;
                }
                return x.Name.CompareTo(y.Name);
            }
        }
    }

}
