/*
 * Runs in-situ audiometry, which tests one ear at a time. The constructor creates a child
 * container and, for each supported side, an audiometer manager and that instrument's preset
 * linking feature. Show records the side, each side's preset and mute state and which memories are
 * linked, then forces a single side, switches to the star normal preset, locks memory buttons and
 * binaural selection, unlinks memories and mutes the instruments. Hide relies on those saved
 * values to undo each step, then resets them, so it expects a prior Show. Around an instrument
 * change the screen is hidden completely and shown again if it was showing.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Application.FittingViews.Audiometer;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using System;
using Shared.Framework.Components;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AudiometerDirector : FittingMainDirector
    {
        private readonly CompositionContainer _container;
        private UserControl _mainPanel;
        /// <summary>
        /// Set at the start of Show and reset to None at the end of Hide.
        /// </summary>
        private FittingSide _sideThatWasActiveUponEnteringAudiometer;
        /// <summary>
        /// Preset indexes saved per side in Show and reset to 0 in Hide; only read for sides whose
        /// context is valid.
        /// </summary>
        private int _rightSideMemoryThatWasActiveUponEnteringAudiometer;
        private int _leftSideMemoryThatWasActiveUponEnteringAudiometer;

        /// <summary>
        /// Mute state saved per side in Show so Hide can return each instrument to it after the
        /// forced mute.
        /// </summary>
        private bool _rightSideMutedUponEnteringAudiometer;
        private bool _leftSideMutedUponEnteringAudiometer;

        /// <summary>
        /// A manager exists only for a side included in the supported side; the other stays null,
        /// which the null-conditional calls in Show tolerate.
        /// </summary>
        private readonly InSituAudiometerManager _leftAudiometerManager;
        private readonly InSituAudiometerManager _rightAudiometerManager;

        /// <summary>
        /// Starts with both sides null and is filled only for supported sides, so per-side lookups
        /// stay within those sides.
        /// </summary>
        private Pair<IPresetLinkingFeature> _linkingFeatures;
        private GeneralTabUserPreferencesFacade _generalUserPreferences;

        //bool to represent if any memories were linked, but got unlinked because of Audiometer
        private bool _wereAnyMemoriesLinkedUponEnteringAudiometer;
        /// <summary>
        /// One list of linked preset indexes per supported side, rebuilt on each Show that finds
        /// linked memories.
        /// </summary>
        private Pair<List<int>> _memoriesLinkedUponEnteringAudiometer;
        /// <summary>
        /// Carries the showing state across an instrument change, from OnPreInstrumentChanged to
        /// OnPostInstrumentChanged.
        /// </summary>
        private bool _overriddenIsShowing;

        public AudiometerDirector(ProFitFittingController controller)
            : base(controller)
        {
            // One container for the lifetime of the director, used for both the side provider and
            // the view model context and disposed in Dispose.
            _container = controller.CreateFittingChildContainer();
            var currentSideProvider = _container.GetExportedValue<ICurrentSideProvider>();

            var fittingDataManager = controller.FittingModel.FittingDataManager;
            _generalUserPreferences = new GeneralTabUserPreferencesFacade();
            _linkingFeatures = new Pair<IPresetLinkingFeature>(null, null);
            if (State.SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                _leftAudiometerManager = new InSituAudiometerManager(fittingDataManager, PRINOZO.Common.ComponentFramework.Data.Side.Left, currentSideProvider);
                _linkingFeatures.Left = State.LeftContext.FittingInstrument.VirtualHearingAid.GetComponent<IPresetLinkingFeature>();
            }

            if (State.SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                _rightAudiometerManager = new InSituAudiometerManager(fittingDataManager, PRINOZO.Common.ComponentFramework.Data.Side.Right, currentSideProvider);
                _linkingFeatures.Right = State.RightContext.FittingInstrument.VirtualHearingAid.GetComponent<IPresetLinkingFeature>();
            }
        }

        protected override string GetTitle()
        {
            return ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Audio_Audiometer);
        }

        protected override FittingGraphType GetFittingGraphType()
        {
            return FittingGraphType.Audiometer;
        }

        /// <summary>
        /// Returns if any memories are currently linked
        /// </summary>
        public bool AreAnyMemoriesLinked
        {
            get
            {
                // True when any supported side has at least one linked preset index; with nothing
                // linked on every side it is false and Show skips unlinking.
                return State.SupportedSide.GetSingleSideIterator().Any(side => _linkingFeatures != null && _linkingFeatures[side].GetLinkedPresetIndexes().Any());
            }
        }

        /// <summary>
        /// Fills _memoriesLinkedUponEnteringAudiometer with a list of which memories were linked
        /// _memoriesLinkedUponEnteringAudiometer is then used to restore preset linking when leaving audiometer
        /// </summary>
        private void SaveWhichMemoriesAreLinkedAndUnlinkMemories()
        {
            // A new pair replaces whatever an earlier Show saved.
            _memoriesLinkedUponEnteringAudiometer = new Pair<List<int>>();
            foreach (FittingSide side in State.SupportedSide.GetSingleSideIterator())
            {
                _memoriesLinkedUponEnteringAudiometer[side] = new List<int>();
                // One-way linking is switched off before individual presets are unlinked.
                _linkingFeatures[side].IsOneWayPresetLinkingActive.Position = false;
                // Only presets whose link control is enabled are considered; for example, if
                // presets 1 and 3 are linked the side's list becomes [1, 3] and both are unlinked.
                foreach (var preset in _linkingFeatures[side].FeaturePresets.Where(preset => preset.IsPresetLinked.Enabled))
                {
                    if (preset.IsPresetLinked.Position)
                    {
                        _memoriesLinkedUponEnteringAudiometer[side].Add(preset.PresetIndex);
                        preset.IsPresetLinked.Position = false;
                    }
                }
            }
        }

        private void RestoreMemoryLinking()
        {
            // With the one-way linking preference on, every enabled preset is linked; with it off,
            // only presets saved on entry are. For example, saved [1, 3] with presets 1 to 3 links
            // 1 and 3 and unlinks 2 when the preference is off, and links all three when it is on.
            bool oneWayLinkingInUserPreference = _generalUserPreferences.EnableOneWayMemoryLinking;
            foreach (FittingSide side in State.SupportedSide.GetSingleSideIterator())
            {
                _linkingFeatures[side].IsOneWayPresetLinkingActive.Position = oneWayLinkingInUserPreference;
                foreach (var preset in _linkingFeatures[side].FeaturePresets.Where(x => x.IsPresetLinked.Enabled))
                {
                    bool shouldLink = true;
                    //if not in user preferences and was not set to linked by user, unlock
                    if (!oneWayLinkingInUserPreference)
                    {
                        shouldLink = _memoriesLinkedUponEnteringAudiometer[side].Contains(preset.PresetIndex);
                    }
                    preset.IsPresetLinked.Position = shouldLink;
                }
            }
        }

        public override void Show()
        {
            // Saved before a binaural selection is replaced by the right side below.
            _sideThatWasActiveUponEnteringAudiometer = State.CurrentSide;
            State.ShowingMonauralOnlyScreen = true;

            // Binaural selection stays disabled until Hide enables it again.
            _MainGraphDecorator.SetBinauralSelectEnabled(false);

            // Each side's manager is passed together with the opposite side's manager; a side
            // without a manager receives null.
            _MainGraphDecorator.SetAudiometerManager(_leftAudiometerManager, FittingSide.Left, _rightAudiometerManager);
            _MainGraphDecorator.SetAudiometerManager(_rightAudiometerManager, FittingSide.Right, _leftAudiometerManager);

            _leftAudiometerManager?.AddEstimatedPointOnATLCurve();
            _rightAudiometerManager?.AddEstimatedPointOnATLCurve();

            // The test runs on one ear only, so a binaural selection is replaced by one side: right,
            // which is also the receiver ear when the left instrument is a CROS left transmitter.
            if (State.CurrentSide == FittingSide.Binaural)
            {
                Controller.Gesture_SelectRightSideButtonClicked();
            }

            // Applied after the side has been narrowed to a single ear.
            EnforceSideRules();

            // Stays set while the screen is shown and is cleared first thing in Hide.
            State.LockCurrentSideOnInstrumentConnect = true;

            // Captured before unlinking, since AreAnyMemoriesLinked would report false afterwards;
            // Hide relinks only when this is true.
            _wereAnyMemoriesLinkedUponEnteringAudiometer = AreAnyMemoriesLinked;

            if (_wereAnyMemoriesLinkedUponEnteringAudiometer)
            {
                // Unlink memories
                SaveWhichMemoriesAreLinkedAndUnlinkMemories();
            }

            if (State.RightContext.IsValidContext)
            {
                // The preset is saved, the side is switched to the star normal preset and waited
                // for, and its memory buttons are disabled and overridden until Hide.
                _rightSideMemoryThatWasActiveUponEnteringAudiometer = State.RightContext.CurrentPresetIndex;
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() =>
                    State.RightContext.SetCurrentPresetIndexAsync(
                        PresetUtils.GetStarNormalPresetIndex(State.RightContext.VirtualHearingAid)));
                _MainGraphDecorator.SetEnableStateOfAllMemoryButtons(FittingSide.Right, false);
                _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(FittingSide.Right, false, false); // disable the memory buttons until exit the audiometer screen
            }

            if (State.LeftContext.IsValidContext)
            {
                _leftSideMemoryThatWasActiveUponEnteringAudiometer = State.LeftContext.CurrentPresetIndex;
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() =>
                    State.LeftContext.SetCurrentPresetIndexAsync(
                        PresetUtils.GetStarNormalPresetIndex(State.LeftContext.VirtualHearingAid)));
                _MainGraphDecorator.SetEnableStateOfAllMemoryButtons(FittingSide.Left, false);
                _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(FittingSide.Left, false, false); // disable the memory buttons until exit the audiometer screen
            }

            // Mute both ears to allow the testing to take place and save the value of the active mute status pre-audiometry.
            foreach (PRINOZO.Common.ComponentFramework.Data.Side side in State.SupportedSide.GetSingleDormerex2SideIterator())
            {
                if (side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
                {
                    // The current mute state is saved before muting, then external mute control is
                    // overridden off so the instrument stays muted during testing.
                    _leftSideMutedUponEnteringAudiometer = LeftMuteSideManager.MuteActive;

                    LeftMuteSideManager.SetMuteState(true, true);
                    LeftMuteSideManager.SetExternalMuteEnabledOverride(false, true);
                }
                else
                {
                    _rightSideMutedUponEnteringAudiometer = RightMuteSideManager.MuteActive;

                    RightMuteSideManager.SetMuteState(true, true);
                    RightMuteSideManager.SetExternalMuteEnabledOverride(false, true);
                }
            }

            // The base show runs only after all side, preset, linking and mute state has been
            // prepared.
            base.Show();
        }

        private MuteSideManager LeftMuteSideManager
        {
            get
            {
                // The instrument is looked up on each access, so the current instrument for the
                // side is always used.
                return State.FittingDataManager.Instruments[FittingSide.Left].MuteSideManager;
            }
        }
        private MuteSideManager RightMuteSideManager
        {
            get
            {
                return State.FittingDataManager.Instruments[FittingSide.Right].MuteSideManager;
            }
        }

        public override void Hide()
        {
            // The side lock and the view model's active flag are released before the side and
            // memory state are restored.
            State.LockCurrentSideOnInstrumentConnect = false;
            ((AudiometerViewModel)CurrentViewModel).IsActive = false;


            // A binaural entry side was narrowed to right in Show, so the default supported side
            // is restored before binaural is reselected.
            if (_sideThatWasActiveUponEnteringAudiometer == FittingSide.Binaural)
            {
                _MainGraphDecorator.RestoreDefaultSupportedSide();
            }

            // Nothing is reselected when the current side already matches the saved one.
            if (_sideThatWasActiveUponEnteringAudiometer != State.CurrentSide)
            {
                // Reselect side that was previously active
                switch (_sideThatWasActiveUponEnteringAudiometer)
                {
                    case FittingSide.Binaural:
                        Controller.Gesture_SelectBinauralSideButtonClicked();
                        break;
                    case FittingSide.Left:
                        Controller.Gesture_SelectLeftSideButtonClicked();
                        break;
                    case FittingSide.Right:
                        Controller.Gesture_SelectRightSideButtonClicked();
                        break;
                }
            }

            //now, return the muting back to whatever it was before start the audiometer.
            foreach (PRINOZO.Common.ComponentFramework.Data.Side side in State.SupportedSide.GetSingleDormerex2SideIterator())
            {
                if (side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
                {
                    // External mute control is re-enabled before the saved mute state is applied.
                    LeftMuteSideManager.SetExternalMuteEnabledOverride(true, false); // reset the external mute status so that it can be controlled after we leave the audiometer panel
                    LeftMuteSideManager.SetMuteState(_leftSideMutedUponEnteringAudiometer, true);
                    // the following statement makes sure the mute icon is correct on the binaural view. 
                    LeftMuteSideManager.RefreshMuteStatus();
                }
                else
                {
                    RightMuteSideManager.SetExternalMuteEnabledOverride(true, false); // reset the external mute status so that it can be controlled after we leave the audiometer panel
                    RightMuteSideManager.SetMuteState(_rightSideMutedUponEnteringAudiometer, true);
                    // the following statement makes sure the mute icon is correct on the binaural view. 
                    RightMuteSideManager.RefreshMuteStatus();
                }
            }

            // Restore active memories to state prior to entering audiometer if things haven't been changed yet (i.e. enabled even without users clicking on memory buttons), 
            // we can set the memory back with a flag so that no extra events is fired for connection timeout.
            if (State.RightContext.IsValidContext && State.LeftContext.IsValidContext && _rightSideMemoryThatWasActiveUponEnteringAudiometer == _leftSideMemoryThatWasActiveUponEnteringAudiometer)
            {
                // Both contexts valid and both saved presets equal, for example 2 and 2, sets each
                // side without its own event and fires one binaural preset change for preset 2;
                // with 2 and 3 the else branch sets each side through the normal path.
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.RightContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(_rightSideMemoryThatWasActiveUponEnteringAudiometer));
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(_leftSideMemoryThatWasActiveUponEnteringAudiometer));
                _State.FirePresetChanged(_rightSideMemoryThatWasActiveUponEnteringAudiometer, FittingSide.Binaural);
            }
            else //otherwise, we still have to call user behavior to set the memory back
            {
                if (State.RightContext.IsValidContext)
                {
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.RightContext.SetCurrentPresetIndexAsync(_rightSideMemoryThatWasActiveUponEnteringAudiometer));
                }
                if (State.LeftContext.IsValidContext)
                {
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexAsync(_leftSideMemoryThatWasActiveUponEnteringAudiometer));
                }
            }

            // Enable the memory buttons
            if (State.RightContext.IsValidContext)
            {
                // Memory buttons are re-enabled and their override released only for sides with a
                // valid context, matching the sides disabled in Show.
                _MainGraphDecorator.SetEnableStateOfAllMemoryButtons(FittingSide.Right, true);
                _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(FittingSide.Right, true, false); // ensable the memory buttons after exiting the audiometer screen
            }

            if (State.LeftContext.IsValidContext)
            {
                _MainGraphDecorator.SetEnableStateOfAllMemoryButtons(FittingSide.Left, true);
                _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(FittingSide.Left, true, false); // ensable the memory buttons after exiting the audiometer screen
            }

            // Relinking runs only when Show found and saved linked memories.
            if (_wereAnyMemoriesLinkedUponEnteringAudiometer)
            {
                // Relink memories which were previously linked
                RestoreMemoryLinking();
            }


            // Binaural selection, disabled in Show, is enabled again.
            _MainGraphDecorator.SetBinauralSelectEnabled(true);

            State.ShowingMonauralOnlyScreen = false;

            // Saved values are reset so nothing from this visit carries into the next Show.
            _sideThatWasActiveUponEnteringAudiometer = FittingSide.None;
            _rightSideMemoryThatWasActiveUponEnteringAudiometer = _leftSideMemoryThatWasActiveUponEnteringAudiometer = 0;
            // The decorator drops its references to both audiometer managers.
            _MainGraphDecorator.SetAudiometerManager(null, FittingSide.Left, null);
            _MainGraphDecorator.SetAudiometerManager(null, FittingSide.Right, null);

            // The base hide runs last, after all state from Show has been restored.
            base.Hide();
        }

        public override void Dispose()
        {
            // Disposes the container created in the constructor.
            _container?.Dispose();
            base.Dispose();
        }

        public override bool BinauralSupported
        {
            // Reports binaural fitting as unsupported for this screen.
            get { return false; }
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new AudiometerView();
            return _mainPanel;
        }

        protected override bool AreCircuitsIncompatible()
        {
            // Reports circuits as compatible for this screen.
            return false;
        }

        protected override void OnPreInstrumentChanged(object sender, EventArgs e)
        {
            base.OnPreInstrumentChanged(sender, e);

            // Records whether the screen was showing before HideCompletely runs, so the
            // post-change handler can show it again.
            _overriddenIsShowing = IsShowing;

            if (IsShowing)
            {
                HideCompletely();
            }
        }

        protected override void OnPostInstrumentChanged(object sender, EventArgs e)
        {
            base.OnPostInstrumentChanged(sender, e);
            // Shows again if the screen is showing now or was showing before the change; the saved
            // flag is then cleared.
            if (IsShowing || _overriddenIsShowing) { ShowCompletely(); }
            _overriddenIsShowing = false;
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            var fittingViewModelContext = _container.GetExportedValue<IFittingViewModelContext>();
            var currentSideProvider = _container.GetExportedValue<ICurrentSideProvider>();
            // The acoustic options view model is taken from the main graph decorator, which is
            // cast to the WPF decorator type.
            LaunchAcousticOptionsViewModel laoVM = ((WPFMainGraphDecorator)_MainGraphDecorator).UpperGraphsViewModel.LaunchAcousticOptionsViewModel;
            // The view model receives both side managers; either one may be null when its side is
            // not supported.
            return new AudiometerViewModel(fittingViewModelContext, currentSideProvider, _leftAudiometerManager, _rightAudiometerManager, laoVM);
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel is AudiometerViewModel audiometerViewModel)
            {
                audiometerViewModel.IsActive = true;
            }
            //Justification: Keep this for now since we use this view model in this director
            _mainPanel.DataContext = CurrentViewModel;
            // The view model is marked active and set as the panel's DataContext before the base
            // activation runs.
            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel is AudiometerViewModel audiometerViewModel)
            {
                audiometerViewModel.IsActive = false;
            }
            //Justification: Keep this for now since we use this view model in this director
            _mainPanel.DataContext = null;
            // Unlike activation, deactivation also clears the panel's DataContext before the base
            // deactivation runs.
            base.DeActivateCurrentViewModel();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            switch (feature)
            {
                // These features report unavailable while the audiometer screen is active; every
                // other feature is decided by the base director.
                case FittingFeatures.FeedbackCancellerInitialization:
                case FittingFeatures.SpiralRealEarTest:
                case FittingFeatures.AudioStreaming:
                case FittingFeatures.QuickFitStreaming:
                case FittingFeatures.LiveSpeechMapping:
                case FittingFeatures.LiveRealEarMeasurement:
                case FittingFeatures.TinnitusStimulus:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }
    }
}
