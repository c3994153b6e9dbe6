/*
 * Drives the hearing loss simulator screen. It keeps one displayed audiogram per ear and fills
 * each from the normal audiogram, the patient's audiogram or a chosen preset, depending on the
 * mode. That audiogram feeds both the chart bindings and the controller's sound effect. Mode, side
 * and preset choices go through CurrentlyDisplayedAudiogramMode, CurrentSide and the per-side
 * preset map, and each change reloads curves, raises the matching notifications and recomputes the
 * effect. After construction the view must call HearingLossSimulatorViewInitialized (or the report
 * variant), which subscribes to audiogram, model and controller events; Dispose releases them and
 * stops playing sounds. A print copy hides sound controls and reads articulation index texts from
 * the model, while a live copy computes them and writes them there.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.CounselingTools.HearingLossSimulatorReport;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    /// <summary>
    /// Disposable because initialization subscribes to model, controller and drawing-control
    /// events, and Dispose must release them again.
    /// </summary>
    public class HearingLossSimulatorViewModel : ViewModelBase, IDisposable, IHLSReportVM
    {
        #region Private Fields

        private bool _displayCommonSounds;
        private bool _displaySpeechSounds;
        private bool _displaySpeechSpectrum;
        private bool _displayArticulationIndex;
        private bool _isPopupOpen;
        private bool _isInitialized;
        private ObservableCollection<WrappedAudiogramPreset> _defaultAudiogramPresets;
        private ObservableCollection<WrappedAudiogramPreset> _mildAudiogramPresets;
        private ObservableCollection<WrappedAudiogramPreset> _moderateAudiogramPresets;
        private ObservableCollection<WrappedAudiogramPreset> _severeAudiogramPresets;
        private Brush _presetFillBrush;
        private HLSAudiogramMode _CurrentDisplayedAudiogramMode;
        /// <summary>
        /// When true, sound controls are hidden and articulation index texts are read back from the
        /// model instead of being calculated.
        /// </summary>
        private bool _isPrintCopy;
        /// <summary>
        /// Drawing control taken from the view on initialization. The descriptor below watches its
        /// CanUndo property and is removed again in Dispose.
        /// </summary>
        private DrawingUserControl _drawingUserControl;
        private DependencyPropertyDescriptor _descriptor;
        private DrawingMode _drawingMode;
        private DelegateCommand _exitDrawingModeCommand;
        /// <summary>
        /// Empty means PresetToolTip falls back to the translated closed-popup text.
        /// </summary>
        private string _presetToolTip = string.Empty;
        /// <summary>
        /// Starts binaural. UpdateSideToggles may narrow it to the one ear that SupportedSide
        /// allows.
        /// </summary>
        private FittingSide _currentSide = FittingSide.Binaural;
        /// <summary>
        /// Single displayed audiogram whose curves UpdateCurrentlyDisplayedAudiogram replaces per
        /// ear. The field is never reassigned here, so the PointChanged subscription made in
        /// BindToEvents stays on the same instance.
        /// </summary>
        private FittingAudiogram _currentlyDisplayedAudiogram = new FittingAudiogram(CounselingToolsModel.CreateDefaultAudiogram(), CounselingToolsModel.CreateDefaultAudiogram());
        /// <summary>
        /// Last preset chosen per side, keyed Left, Right and Binaural. A missing or None entry
        /// falls back to the opposite side in GetLastSelectedAudiogramPresetType.
        /// </summary>
        private Dictionary<FittingSide, AudiogramPresetType> _lastSelectedAudiogramPresetTypes = new Dictionary<FittingSide, AudiogramPresetType>(3);
        /// <summary>
        /// Every wrapped preset list built by WrapPresetList, so Dispose and
        /// UpdateAudiogramPresetViews can reach them all. A list joins only once its property is
        /// first read.
        /// </summary>
        private List<ObservableCollection<WrappedAudiogramPreset>> _allPresetLists = new List<ObservableCollection<WrappedAudiogramPreset>>(4);
        /// <summary>
        /// Replaced in the constructor by the loaded button resource dictionary, which supplies
        /// brushes to the preset wrappers and the default PresetFillBrush.
        /// </summary>
        private ResourceDictionary buttonResources = new ResourceDictionary();

        #endregion Private Fields

        #region Public Methods

        #region Constructors

        /// <summary>
        /// Stores the dependencies, loads the button resources, primes the model's articulation
        /// index texts for both ears and registers the view commands by name in the shared command
        /// dictionary, so they can be looked up by those names.
        /// </summary>
        public HearingLossSimulatorViewModel(ICounselingToolsController controller,
                                             ICounselingToolsModel model,
                                             bool isPrintCopy)
            : base((ProFit.Controls.General.WPF.IIsActive)null)
        {
            Model = model;
            Controller = controller;
            _isPrintCopy = isPrintCopy;

            // Loaded before any preset wrapper is built, because WrapPresetList,
            // PresetToggleButtonClick and PresetFillBrush all read from it.
            buttonResources = System.Windows.Application.LoadComponent(new Uri("/ProFit.App;component/HearingLossSimulator/Resources/Templates/ButtonResources.xaml", UriKind.Relative)) as ResourceDictionary;

            // For a live copy GetArticulationIndexText calculates the text; for a print copy it
            // returns what the model already holds. Either way these assignments keep the model's
            // entries in step with this instance.
            Model.ArticulationIndexes.Left = GetArticulationIndexText(Side.Left);
            Model.ArticulationIndexes.Right = GetArticulationIndexText(Side.Right);

            HearingLossSimulatorViewCommandDictionary.Instance.AddCommand("HearingLossSimulatorViewInitialized", new DelegateCommand(HearingLossSimulatorViewInitialized));
            HearingLossSimulatorViewCommandDictionary.Instance.AddCommand("PresetToggleButtonClick", new DelegateCommand(PresetToggleButtonClick));
            HearingLossSimulatorViewCommandDictionary.Instance.AddCommand("StopButtonClick", new DelegateCommand(StopButtonClick));
            HearingLossSimulatorViewCommandDictionary.Instance.AddCommand("EnforceUncheckedAudiogramModeRulesToggleButtonUnchecked", new DelegateCommand(EnforceUncheckedAudiogramModeRulesToggleButtonUnchecked));
            HearingLossSimulatorViewCommandDictionary.Instance.AddCommand("UndoButtonClick", new DelegateCommand(UndoButtonClick));
            HearingLossSimulatorViewCommandDictionary.Instance.AddCommand("SideToggleButtonUnChecked", new DelegateCommand(SideToggleButtonUnChecked));
        }

        #endregion Constructors

        /// <summary>
        /// Hands the named sound to the controller, which decides whether to start or stop it.
        /// </summary>
        public void PlaySound(string sound)
        {
            Controller.OnTogglePlayStopSound(sound);
        }

        #region Sounds

        public ICounselingToolsModel Model { get; private set; }

        public ICounselingToolsController Controller { get; private set; }

        #endregion Sounds

        #region Checkbox Options

        /// <summary>
        /// The play-sounds hint depends on this flag, so it is raised together with the flag
        /// itself.
        /// </summary>
        public bool DisplayCommonSounds
        {
            get
            {
                return _displayCommonSounds;
            }
            set
            {
                if (_displayCommonSounds != value)
                {
                    _displayCommonSounds = value;
                    RaisePropertyChanged("DisplayCommonSounds");
                    RaisePropertyChanged("DisplayClickPicturesToPlaySoundsMessage");
                    OnPropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// DisplaySpectrumPolygon derives from this flag, so it is raised as well.
        /// </summary>
        public bool DisplaySpeechSounds
        {
            get
            {
                return _displaySpeechSounds;
            }
            set
            {
                if (_displaySpeechSounds != value)
                {
                    _displaySpeechSounds = value;
                    RaisePropertyChanged("DisplaySpeechSounds");
                    RaisePropertyChanged("DisplaySpectrumPolygon");
                }
            }
        }

        public bool DisplaySpeechSpectrum
        {
            get
            {
                return _displaySpeechSpectrum;
            }
            set
            {
                if (_displaySpeechSpectrum != value)
                {
                    _displaySpeechSpectrum = value;
                    RaisePropertyChanged("DisplaySpeechSpectrum");
                    RaisePropertyChanged("DisplaySpectrumPolygon");
                    RaisePropertyChanged("DisplayClickPicturesToPlaySoundsMessage");
                }
            }
        }

        /// <summary>
        /// Shown only on a live copy, and only while speech spectrum or common sounds are on. For
        /// example, a print copy with both on still returns false.
        /// </summary>
        public bool DisplayClickPicturesToPlaySoundsMessage
        {
            get
            {
                bool displayingContentOptions = DisplaySpeechSpectrum || DisplayCommonSounds;
                return !_isPrintCopy && displayingContentOptions;
            }
        }

        /// <summary>
        /// Sound controls appear only on a live copy.
        /// </summary>
        public bool DisplayStopSounds
        {
            get
            {
                return !_isPrintCopy;
            }
        }

        /// <summary>
        /// The spectrum polygon shows for either speech option.
        /// </summary>
        public bool DisplaySpectrumPolygon
        {
            get
            {
                return DisplaySpeechSpectrum || DisplaySpeechSounds;
            }
        }

        /// <summary>
        /// Changing it refreshes all articulation-index bindings. The next text read then stores
        /// the model's copy of the text, or clears it, to match.
        /// </summary>
        public bool DisplayArticulationIndex
        {
            get
            {
                return _displayArticulationIndex;
            }
            set
            {
                if (_displayArticulationIndex != value)
                {
                    _displayArticulationIndex = value;
                    RaisePropertyChangedForArticulationIndex();
                }
            }
        }

        /// <summary>
        /// Separate left and right texts appear only in binaural view with the index switched on,
        /// when the two ears give different texts and the FOV audiogram is not shown. Reading the
        /// two texts also runs GetArticulationIndexText for each ear.
        /// </summary>
        public bool DisplayArticulationIndexPerSide
        {
            get
            {
                return CurrentSide == FittingSide.Binaural &&
                       DisplayArticulationIndex &&
                       ArticulationIndexTextLeft != ArticulationIndexTextRight &&
                       CurrentlyDisplayedAudiogramMode != HLSAudiogramMode.FOV;
            }
        }

        /// <summary>
        /// Complements DisplayArticulationIndexPerSide: a single text shows when the index is on,
        /// the per-side layout is not in use and the mode is not FOV. In FOV mode neither layout
        /// shows.
        /// </summary>
        public bool DisplayOneArticulationIndex
        {
            get
            {
                return DisplayArticulationIndex && !DisplayArticulationIndexPerSide && CurrentlyDisplayedAudiogramMode != HLSAudiogramMode.FOV;
            }
        }


        public bool IsPopupOpen
        {
            get
            {
                return _isPopupOpen;
            }
            set
            {
                if (_isPopupOpen != value)
                {
                    _isPopupOpen = value;
                    RaisePropertyChanged("IsPopupOpen");
                }
            }
        }

        /// <summary>
        /// Set at the end of either initialization method. The setter raises no change
        /// notification.
        /// </summary>
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                if (_isInitialized != value)
                {
                    _isInitialized = value;
                }
            }
        }
        #endregion Checkbox Options

        #region Audiogram Mode Toggle Button

        #region Preset Audiogram Mode Toggle Button

        /// <summary>
        /// Reading maps the current side's preset type to the Key of its entry in the model
        /// presets. Writing ignores None and Normal, stores the type for the current side (for
        /// binaural, all three sides) and then switches to preset mode, which reloads both ears'
        /// curves.
        /// </summary>
        public AudiogramPresetType CurrentlySelectedAudiogramPresetKey
        {
            get { return Model.AudiogramPresets[CurrentlySelectedAudiogramPresetType].Key; }
            set
            {
                if (value == AudiogramPresetType.None || value == AudiogramPresetType.Normal)
                {
                    return;
                }

                CurrentlySelectedAudiogramPresetType = value;
                CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.APM;
            }
        }

        /// <summary>
        /// Wrapped lazily on first read and cached, and WrapPresetList registers the result in
        /// _allPresetLists. The Mild, Moderate and Severe lists follow the same pattern.
        /// </summary>
        public ObservableCollection<WrappedAudiogramPreset> DefaultAudiogramPresets
        {
            get
            {
                if (_defaultAudiogramPresets == null)
                {
                    _defaultAudiogramPresets = WrapPresetList(Model.DefaultAudiogramPresets);
                }
                return _defaultAudiogramPresets;
            }
        }

        public ObservableCollection<WrappedAudiogramPreset> MildAudiogramPresets
        {
            get
            {
                if (_mildAudiogramPresets == null)
                {
                    _mildAudiogramPresets = WrapPresetList(Model.MildAudiogramPresets);
                }
                return _mildAudiogramPresets;
            }
        }

        public ObservableCollection<WrappedAudiogramPreset> ModerateAudiogramPresets
        {
            get
            {
                if (_moderateAudiogramPresets == null)
                {
                    _moderateAudiogramPresets = WrapPresetList(Model.ModerateAudiogramPresets);
                }
                return _moderateAudiogramPresets;
            }
        }

        public ObservableCollection<WrappedAudiogramPreset> SevereAudiogramPresets
        {
            get
            {
                if (_severeAudiogramPresets == null)
                {
                    _severeAudiogramPresets = WrapPresetList(Model.SevereAudiogramPresets);
                }
                return _severeAudiogramPresets;
            }
        }

        #endregion Preset Audiogram Mode Toggle Button

        #region Audiogram Description Text

        /// <summary>
        /// A single side shows its own ear. Binaural shows the right ear's text, which is what the
        /// one-text layout displays.
        /// </summary>
        public string ArticulationIndexText
        {
            get
            {
                return CurrentSide.IsSingleSide()
                    ? GetArticulationIndexText(CurrentSide.ToSide())
                    : GetArticulationIndexText(Side.Right);
            }
        }

        public string ArticulationIndexTextRight
        {
            get
            {
                return GetArticulationIndexText(Side.Right);
            }
        }

        public string ArticulationIndexTextLeft
        {
            get
            {
                return GetArticulationIndexText(Side.Left);
            }
        }

        /// <summary>
        /// Print copies return the model's stored text, or an empty string if none is stored. Live
        /// copies fill the translated template with the calculated index and store the text in the
        /// model only while DisplayArticulationIndex is on, setting it to null otherwise. Each
        /// binding read of the text properties therefore rewrites the model entry.
        /// </summary>
        public string GetArticulationIndexText(Side side)
        {
            var ai = string.Empty;

            if (_isPrintCopy)
            {
                if (Model.ArticulationIndexes[side] != null)
                {
                    ai = Model.ArticulationIndexes[side];
                }
            }
            else
            {
                ai = string.Format(CultureInfo.CurrentCulture,
                                   UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramArticulationIndexText),
                                   CalculateArticulationIndex(side));
                Model.ArticulationIndexes[side] = DisplayArticulationIndex ? ai : null;
            }

            return ai;
        }

        /// <summary>
        /// Puts the translated right-ear abbreviation before the description of the current mode;
        /// in APM the description is the right side's preset name. AudiogramTextLeft does the same
        /// for the left ear.
        /// </summary>
        public string AudiogramTextRight
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingLossSideRightAbbreviation), GetAudiogramDescription(FittingSide.Right)); }
        }

        public string AudiogramTextLeft
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingLossSideLeftAbbreviation), GetAudiogramDescription(FittingSide.Left)); }
        }

        #endregion Audiogram Description Text

        #region Preset Selection Toggle Button

        /// <summary>
        /// Falls back to the hls_presetaudiogram brush from the button resources until a preset
        /// click sets a brush. Dispose sets it back to null, so the fallback applies again.
        /// </summary>
        public Brush PresetFillBrush
        {
            get
            {
                return _presetFillBrush ?? (Brush)buttonResources["hls_presetaudiogram"];
            }

            set
            {
                if (_presetFillBrush != value)
                {
                    _presetFillBrush = value;
                    RaisePropertyChanged("PresetFillBrush");
                }
            }
        }

        /// <summary>
        /// Falls back to the translated closed-popup text until a preset click stores that preset's
        /// description. Dispose resets it to empty.
        /// </summary>
        public string PresetToolTip
        {
            get
            {
                return string.IsNullOrEmpty(_presetToolTip)
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PresetPopulationToolTipClosed)
                    : _presetToolTip;
            }
            set
            {
                if (_presetToolTip != value)
                {
                    _presetToolTip = value;
                    RaisePropertyChanged("PresetToolTip");
                }
            }
        }

        #endregion Preset Selection Toggle Button

        #endregion Audiogram Mode Toggle Button

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Reads every public field of the given type with a null target and treats non-empty
        /// string values as sound names. Only the sounds the controller reports as playing are
        /// stopped.
        /// </summary>
        private void StopSounds(Type soundsType)
        {
            foreach (var fieldInfo in soundsType.GetFields())
            {
                var sound = fieldInfo.GetValue(null) as string;
                if (!string.IsNullOrEmpty(sound) && Controller.IsSoundPlaying(sound))
                {
                    Controller.StopSound(sound);
                }
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Unchecks any checked preset wrappers, restores the brush and tooltip defaults, detaches
        /// the undo listener and stops all simulator sounds. It then unsubscribes from events,
        /// which also disables the controller's effect for the current side.
        /// </summary>
        public void Dispose()
        {
            foreach (var presetList in _allPresetLists)
            {
                foreach (var preset in presetList.Where(p => p != null && p.IsChecked))
                {
                    preset.IsChecked = false;
                }
            }

            _presetFillBrush = null;
            _presetToolTip = string.Empty;

            // The null-conditional covers disposal before initialization has attached the
            // descriptor.
            _descriptor?.RemoveValueChanged(_drawingUserControl, canUndo_Changed);
            _descriptor = null;

            StopSounds(typeof(HearingLossSimulatorSoundTypes));

            UnBindFromEvents();
        }

        public bool IsBinauralSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The order in the setter matters. OnCurrentSideChanged first reloads curves, toggles,
        /// preset views, the sound effect and the audiogram for the new side. UpdateSideToggles may
        /// then replace the side with SupportedSide, which re-enters this setter. Only after that
        /// are the articulation index bindings refreshed.
        /// </summary>
        public FittingSide CurrentSide
        {
            get
            {
                return _currentSide;
            }
            set
            {
                if (_currentSide != value)
                {
                    _currentSide = value;
                    OnCurrentSideChanged();
                    UpdateSideToggles();
                    RaisePropertyChangedForArticulationIndex();
                }
            }
        }

        /// <summary>
        /// Only Patient mode restricts the side. With patient data on just one ear that ear is
        /// returned, and with none the result is None. In other modes, or with both ears available,
        /// the result is Binaural.
        /// </summary>
        public FittingSide SupportedSide
        {
            get
            {
                if (CurrentlyDisplayedAudiogramMode == HLSAudiogramMode.Patient)
                {
                    if (!Model.IsPatientAudiogramAvailable(FittingSide.Right) && Model.IsPatientAudiogramAvailable(FittingSide.Left))
                    {
                        return FittingSide.Left;
                    }
                    else if (Model.IsPatientAudiogramAvailable(FittingSide.Right) && !Model.IsPatientAudiogramAvailable(FittingSide.Left))
                    {
                        return FittingSide.Right;
                    }
                    else if (!Model.IsPatientAudiogramAvailable(FittingSide.Right) && !Model.IsPatientAudiogramAvailable(FittingSide.Left))
                    {
                        return FittingSide.None;
                    }
                }

                return FittingSide.Binaural;
            }
        }

        /// <summary>
        /// Setting None is ignored. Choosing APM while the current side's last preset is Normal
        /// falls back to FOV, so the normal audiogram is shown instead. The setter has no equality
        /// check, so assigning the current mode again still reloads both ears and re-raises all
        /// dependent notifications.
        /// </summary>
        public HLSAudiogramMode CurrentlyDisplayedAudiogramMode
        {
            get { return _CurrentDisplayedAudiogramMode; }
            set
            {
                if (value == HLSAudiogramMode.None)
                {
                    return;
                }

                _CurrentDisplayedAudiogramMode = value;

                if (_CurrentDisplayedAudiogramMode == HLSAudiogramMode.APM && GetLastSelectedAudiogramPresetType(CurrentSide) == AudiogramPresetType.Normal)
                {
                    _CurrentDisplayedAudiogramMode = HLSAudiogramMode.FOV;
                }

                // Both ears are reloaded whatever CurrentSide is. In APM, an ear with no
                // remembered preset keeps its previous curves.
                UpdateCurrentlyDisplayedAudiogram(_CurrentDisplayedAudiogramMode, FittingSide.Binaural);

                OnCurrentlyDisplayedAudiogramModeChanged();
                RaisePropertyChanged("CurrentlyDisplayedAudiogramMode");
                RaisePropertyChangedForArticulationIndex();
                RaisePropertyChangedForAudiogramCurves();
            }
        }

        public FittingAudiogramCurveType CurrentFittingAudiogramCurveType { get; private set; }

        public AudiogramPointType CurrentAudiogramPointType { get; private set; }

        public FittingAudiogram CurrentlyDisplayedAudiogram
        {
            get { return _currentlyDisplayedAudiogram; }
        }

        /// <summary>
        /// Converts the fitting side to a single ear before asking the displayed audiogram for that
        /// ear's raw audiogram.
        /// </summary>
        public IAudiogram RawCurrentlyDisplayedAudiogramForSide(FittingSide side)
        {
            return CurrentlyDisplayedAudiogram.AudiogramForSide(side.ToSide());
        }

        /// <summary>
        /// The text depends only on the mode, except in APM, where each side names its own last
        /// preset. None and unlisted modes give an empty string.
        /// </summary>
        public string GetAudiogramDescription(FittingSide side)
        {
            switch (CurrentlyDisplayedAudiogramMode)
            {
                case HLSAudiogramMode.FOV:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FOV_AudiogramName);

                case HLSAudiogramMode.Patient:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearinglossSimulatorAudiogramNameForYourAudiogram);

                case HLSAudiogramMode.APM:
                    return TranslatePresetAudiogramName(GetLastSelectedAudiogramPresetType(side));

                case HLSAudiogramMode.None:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Shorthand for the preset map entry of CurrentSide. Writing through it on the binaural
        /// side updates all three entries.
        /// </summary>
        public AudiogramPresetType CurrentlySelectedAudiogramPresetType
        {
            get { return GetLastSelectedAudiogramPresetType(CurrentSide); }
            set { SetLastSelectedAudiogramPresetType(CurrentSide, value); }
        }

        /// <summary>
        /// Looks up the requested side and, if that entry is missing or None, uses the opposite
        /// side's entry. For example, with only Right set to a preset, asking for Left returns that
        /// same preset. Returns None when neither entry exists.
        /// </summary>
        public AudiogramPresetType GetLastSelectedAudiogramPresetType(FittingSide side)
        {
            AudiogramPresetType lastSelectedAudiogramPresetType = AudiogramPresetType.None;
            if (_lastSelectedAudiogramPresetTypes.ContainsKey(side))
            {
                lastSelectedAudiogramPresetType = _lastSelectedAudiogramPresetTypes[side];
            }
            // No AudiogramPresetType defined on side, so use side opposite from requested side.
            if (lastSelectedAudiogramPresetType == AudiogramPresetType.None && _lastSelectedAudiogramPresetTypes.ContainsKey(side.OtherSide()))
            {
                lastSelectedAudiogramPresetType = _lastSelectedAudiogramPresetTypes[side.OtherSide()];
            }
            return lastSelectedAudiogramPresetType;
        }

        /// <summary>
        /// A single side updates only its own entry. Binaural writes the same type to Binaural,
        /// Right and Left, so later single-side lookups agree with it. Preset views are refreshed
        /// after the write.
        /// </summary>
        public void SetLastSelectedAudiogramPresetType(FittingSide side, AudiogramPresetType audiogramPresetType)
        {
            if (side.IsSingleSide())
            {
                _lastSelectedAudiogramPresetTypes[side] = audiogramPresetType;
            }

            if (side == FittingSide.Binaural)
            {
                _lastSelectedAudiogramPresetTypes[FittingSide.Binaural] = audiogramPresetType;
                _lastSelectedAudiogramPresetTypes[FittingSide.Right] = audiogramPresetType;
                _lastSelectedAudiogramPresetTypes[FittingSide.Left] = audiogramPresetType;
            }

            OnLastSelectedAudiogramPresetTypeChanged();
        }

        /// <summary>
        /// Patient mode can be chosen when either ear has a patient audiogram.
        /// </summary>
        public bool PatientEnabled
        {
            get { return Model.IsPatientAudiogramAvailable(FittingSide.Right) || Model.IsPatientAudiogramAvailable(FittingSide.Left); }
        }

        /// <summary>
        /// Checking switches to Patient mode. Unchecking changes nothing; it only re-raises the
        /// toggle notifications, so the bound toggle rereads the getter and stays checked while the
        /// mode is still Patient. The Normal and Preset toggles follow the same rule.
        /// </summary>
        public bool PatientAudiogramChecked
        {
            get { return CompareCurrentlyDisplayedAudiogramMode(HLSAudiogramMode.Patient); }
            set
            {
                if (value)
                {
                    CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.Patient;
                }

                UpdateAudiogramModeToggles();
            }
        }

        public bool NormalAudiogramChecked
        {
            get { return CompareCurrentlyDisplayedAudiogramMode(HLSAudiogramMode.FOV); }
            set
            {
                if (value)
                {
                    CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.FOV;
                }

                UpdateAudiogramModeToggles();
            }
        }

        public bool PresetAudiogramChecked
        {
            get { return CompareCurrentlyDisplayedAudiogramMode(HLSAudiogramMode.APM); }
            set
            {
                if (value)
                {
                    CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.APM;
                }

                UpdateAudiogramModeToggles();
            }
        }

        /// <summary>
        /// Enabled once the current side has a remembered preset other than None or Normal,
        /// directly or through the opposite-side fallback. The empty setter discards writes that
        /// come back from the binding.
        /// </summary>
        public bool PresetEnabled
        {
            get { return CurrentlySelectedAudiogramPresetType != AudiogramPresetType.None && CurrentlySelectedAudiogramPresetType != AudiogramPresetType.Normal; }
            set { }
        }

        #region Audiogram Display Logic

        /// <summary>
        /// Visible when the current side includes the left ear; ShowRightAudiogram mirrors this for
        /// the right ear.
        /// </summary>
        public bool ShowLeftAudiogram
        {
            get
            {
                if (CurrentSide.IsSideIncluded(FittingSide.Left))
                {
                    return true;
                }

                return false;
            }
        }
        public bool ShowRightAudiogram
        {
            get
            {
                if (CurrentSide.IsSideIncluded(FittingSide.Right))
                {
                    return true;
                }

                return false;
            }
        }

        #endregion Audiogram Display Logic

        #region Line Points

        /// <summary>
        /// Each of these eight properties turns one displayed curve into a frequency-to-level list.
        /// The lists are split by point type, so normal and no-response points reach separate
        /// bindings.
        /// </summary>
        public SortedList<int, double> LeftBCPoints
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetBoneThresholdCurve(Side.Left).Curve, AudiogramPointType.Normal); }
        }

        public SortedList<int, double> RightBCPoints
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetBoneThresholdCurve(Side.Right).Curve, AudiogramPointType.Normal); }
        }

        public SortedList<int, double> RightAudiogramPoints
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetATLCurve(Side.Right).Curve, AudiogramPointType.Normal); }
        }

        public SortedList<int, double> LeftAudiogramPoints
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetATLCurve(Side.Left).Curve, AudiogramPointType.Normal); }
        }

        public SortedList<int, double> LeftBCPointsNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetBoneThresholdCurve(Side.Left).Curve, AudiogramPointType.NoResponse); }
        }

        public SortedList<int, double> RightBCPointsNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetBoneThresholdCurve(Side.Right).Curve, AudiogramPointType.NoResponse); }
        }

        public SortedList<int, double> RightAudiogramPointsNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetATLCurve(Side.Right).Curve, AudiogramPointType.NoResponse); }
        }

        public SortedList<int, double> LeftAudiogramPointsNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(CurrentlyDisplayedAudiogram.GetATLCurve(Side.Left).Curve, AudiogramPointType.NoResponse); }
        }

        /// <summary>
        /// Fixed closed outline, built fresh on every read. The first seven points run from 250 to
        /// 6000 along one edge and the last seven return from 6000 to 250 along the other, so the
        /// polygon closes between the last point and the first.
        /// </summary>
        public PointCollection SpeechSpectrumPolygonPoints
        {
            get
            {
                var speechSpectrumPolygonPoints = new PointCollection
                {
                    new Point(250, 48),
                    new Point(500, 59),
                    new Point(1000, 56),
                    new Point(2000, 45),
                    new Point(3000, 40),
                    new Point(4000, 39.8),
                    new Point(6000, 40.3),
                    new Point(6000, 10.3),
                    new Point(4000, 9.5),
                    new Point(3000, 10.5),
                    new Point(2000, 15.5),
                    new Point(1000, 26.8),
                    new Point(500, 28.8),
                    new Point(250, 8.5)
                };
                return speechSpectrumPolygonPoints;
            }
        }

        public PointCollection RegionAboveLeftAudiogram
        {
            get { return ExtendedRegionAboveAudiogram(Side.Left); }
        }

        public PointCollection RegionAboveRightAudiogram
        {
            get { return ExtendedRegionAboveAudiogram(Side.Right); }
        }

        /// <summary>
        /// Builds one outline for both ears. Each ear's air conduction curve is resampled onto the
        /// same logarithmic frequency grid, so index i means the same frequency on both sides, and
        /// at each index the point with the larger level is kept.
        /// </summary>
        public PointCollection RegionAboveCombinedAudiograms
        {
            get
            {
                //In R^2 above will be represented as negative numbers
                // above this combined audiogram where each point on the plot will have the value of the maximum value of the both sides audiograms.
                var aboveRight = GetAudiogramCurveAsPointCollection(CurrentlyDisplayedAudiogram.GetATLCurve(Side.Right).Curve);
                var aboveLeft = GetAudiogramCurveAsPointCollection(CurrentlyDisplayedAudiogram.GetATLCurve(Side.Left).Curve);

                var aboveBinaural = new PointCollection();

                // Sample returns an empty collection for a missing or empty curve. If only one ear
                // has no curve, the counts differ and an empty outline is returned.
                aboveRight = Sample(aboveRight);
                aboveLeft = Sample(aboveLeft);

                if (aboveLeft.Count != aboveRight.Count)
                {
                    return aboveBinaural;
                }

                for (var i = 0; i < aboveRight.Count; i++)
                {
                    var pointAbove = (aboveRight[i].Y > aboveLeft[i].Y) ? aboveRight[i] : aboveLeft[i];
                    aboveBinaural.Add(pointAbove);
                }



                if (aboveBinaural.Count > 0)
                {
                    var lastVerticalValue = aboveBinaural.Last().Y;
                    var firstVerticalValue = aboveBinaural.First().Y;

                    // Closes the outline with corners at 10000 and 100 on a fixed level of -10.
                    // ExtendedRegionAboveAudiogram uses negative infinity instead for the
                    // single-ear regions.
                    aboveBinaural.Add(new Point(10000, lastVerticalValue));
                    aboveBinaural.Add(new Point(10000, -10));
                    aboveBinaural.Add(new Point(100, -10));
                    aboveBinaural.Add(new Point(100, firstVerticalValue));
                }

                return aboveBinaural;
            }
        }

        #endregion Line Points

        #region Bindings that control UI visibility



        /// <summary>
        /// Always true, like IsBinauralSupported.
        /// </summary>
        public bool DisplayBinauralToggleButton
        {
            get
            {
                return true;
            }
        }

        #endregion Bindings that control UI visibility

        #region Private Methods

        /// <summary>
        /// Turns one ear's air conduction curve into a closed outline by adding corners at 10000
        /// and 100 on a negative-infinity level. The outline then encloses the area between the
        /// curve and that level. An empty curve gives an empty collection.
        /// </summary>
        private PointCollection ExtendedRegionAboveAudiogram(Side side)
        {
            var audiogram = GetAudiogramCurveAsPointCollection(CurrentlyDisplayedAudiogram.GetATLCurve(side).Curve);

            if (audiogram != null && audiogram.Count > 0)
            {
                var lastVerticalValue = audiogram.Last().Y;
                var firstVerticalValue = audiogram.First().Y;

                audiogram.Add(new Point(10000, lastVerticalValue));
                audiogram.Add(new Point(10000, double.NegativeInfinity));
                audiogram.Add(new Point(100, double.NegativeInfinity));
                audiogram.Add(new Point(100, firstVerticalValue));
            }

            return audiogram;
        }

        /// <summary>
        /// Resamples a curve onto a logarithmic grid from 100 up to just under 10000, multiplying
        /// the frequency by 1.025 at each step, which gives 187 samples for any non-empty input.
        /// Samples outside the first and last X take the level at that end, exact matches copy the
        /// point, and the rest are interpolated linearly in log frequency.
        /// </summary>
        private PointCollection Sample(PointCollection points)
        {
            var sampledPoints = new PointCollection();
            if (points == null || points.Count == 0)
            {
                return sampledPoints;
            }

            var currentX = 100d; // ~100 Hz
            const double endX = 10000; // ~10 kHz
            const double samplingIntervals = 0.025;

            while (currentX < endX)
            {
                for (var i = 0; i < points.Count - 1; i++)
                {
                    var start = points[i];
                    var end = points[i + 1];

                    if (currentX < points.First().X)
                    {
                        sampledPoints.Add(new Point(currentX, points.First().Y));
                        break;
                    }

                    if (currentX > points.Last().X)
                    {
                        sampledPoints.Add(new Point(currentX, points.Last().Y));
                        break;
                    }

                    if (start.X == currentX)
                    {
                        sampledPoints.Add(start);
                        break;
                    }

                    // Example: between (1000, 20) and (2000, 40), a sample at about 1414 lies
                    // halfway in log frequency and gets level 30. This branch does not break, so
                    // later segments are still scanned.
                    if (start.X < currentX && end.X > currentX)
                    {
                        var interpolation = (Math.Log10(currentX) - Math.Log10(start.X)) / (Math.Log10(end.X) - Math.Log10(start.X)) * (end.Y - start.Y) + start.Y;
                        sampledPoints.Add(new Point(currentX, interpolation));
                    }
                }

                // Catches samples that no branch above produced. This includes a one-point curve,
                // where the inner loop never runs, and a sample landing exactly on the last
                // point's X, which only a segment's end reaches. Such samples take the curve's
                // last level.
                if (sampledPoints.Count == 0 || sampledPoints.Last().X != currentX)
                {
                    // This would mean we didn't find a correlation in the sampling...probably hit a discontinuity.  If this is the case, which would constitue a really bad point and should avoid this...
                    // And add a point that is closes to the sampling frequency.
                    sampledPoints.Add(new Point(currentX, points.Last().Y));
                }



                // Adding 0.025 times 10^log10(x), which equals x itself, multiplies x by 1.025:
                // 100, 102.5, about 105.06, and so on.
                currentX = currentX + samplingIntervals * Math.Pow(10, Math.Log10(currentX)); //Logarythmic sampling.
            }

            return sampledPoints;
        }

        /// <summary>
        /// Keeps only points of the requested type, keyed by frequency. With a null spectrum the
        /// loop compares i against null, which is false, so an empty list is returned. A repeated
        /// frequency of the same type would make SortedList.Add throw.
        /// </summary>
        private SortedList<int, double> GetAudiogramCurveAsSortedList(AudiogramSpectrum spectrum, AudiogramPointType type)
        {
            var result = new SortedList<int, double>();

            for (var i = 0; i < spectrum?.Count; i++)
            {
                if (spectrum.ValuesList[i].AudiogramPointType == type)
                {
                    var key = spectrum.ValuesList[i].Frequency;
                    var value = spectrum.ValuesList[i].Value;
                    result.Add(key, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the points in their stored order, with frequency as X and level as Y. Null or
        /// empty input gives an empty collection.
        /// </summary>
        private PointCollection GetAudiogramCurveAsPointCollection(AudiogramSpectrum curve)
        {
            var resultingPoints = new PointCollection();

            if (curve != null && curve.Any())
            {
                for (var i = 0; i < curve.Count; i++)
                {
                    resultingPoints.Add(new Point(curve.ValuesList[i].Frequency, curve.ValuesList[i].Value));
                }
            }

            return resultingPoints;
        }

        /// <summary>
        /// Wraps each model preset with the shared button resources and registers the new
        /// collection in _allPresetLists.
        /// </summary>
        private ObservableCollection<WrappedAudiogramPreset> WrapPresetList(List<AudiogramPreset> presets)
        {
            var wrappedPresets = new ObservableCollection<WrappedAudiogramPreset>();

            foreach (var preset in presets)
            {
                wrappedPresets.Add(new WrappedAudiogramPreset(preset, buttonResources));
            }

            _allPresetLists.Add(wrappedPresets);
            return wrappedPresets;
        }

        /// <summary>
        /// For a single side only that ear is processed; binaural processes left and then right.
        /// </summary>
        private void UpdateAudiogram()
        {
            if (Model != null)
            {
                if (CurrentSide.IsSingleSide())
                {
                    CreateAudiogramForSide(CurrentSide);
                    return;
                }

                CreateAudiogramForSide(FittingSide.Left);
                CreateAudiogramForSide(FittingSide.Right);
            }
        }

        private void CreateAudiogramForSide(FittingSide side)
        {
            var airConductionThresholds = RawCurrentlyDisplayedAudiogramForSide(side).AirConductionThresholds;
            var uncomfortableLevel = RawCurrentlyDisplayedAudiogramForSide(side).UncomfortableLevel;
            var boneConductionThresholds = RawCurrentlyDisplayedAudiogramForSide(side).BoneConductionThresholds;

            UpdateSeriesCollection(airConductionThresholds, FittingAudiogramCurveType.ATL, side);
            UpdateSeriesCollection(uncomfortableLevel, FittingAudiogramCurveType.UCL, side);
            UpdateSeriesCollection(boneConductionThresholds, FittingAudiogramCurveType.BoneThreshold, side);
        }

        /// <summary>
        /// Passes the current side's preset type to every wrapped preset in all registered lists.
        /// </summary>
        private void UpdateAudiogramPresetViews()
        {
            foreach (var presetList in _allPresetLists)
            {
                foreach (var preset in presetList)
                {
                    preset.Refresh(CurrentlySelectedAudiogramPresetType);
                }
            }
        }

        private void UpdateSeriesCollection(AudiogramSpectrum curve, FittingAudiogramCurveType curveType, FittingSide currentSide)
        {
            var audiometricCurve = new AudiometricCurve();
            var pointCount = curve?.Count ?? 0;

            if (pointCount > 0)
            {
                foreach (var frequency in curve.Keys)
                {
                    var value = curve[frequency].Value;

                    if (curveType == FittingAudiogramCurveType.ATL && curve.Count > 1)
                    {
                        if (curve[frequency] == curve.First().Value && frequency > 250)
                        {
                            audiometricCurve.Add(new AudiometricPoint(250, value, AudiogramPointType.Normal, true));
                        }
                    }

                    audiometricCurve.Add(new AudiometricPoint(frequency, value, curve[frequency].AudiogramPointType));

                    var frequencies = curve.Frequencies.ToList();
                    if (curveType == FittingAudiogramCurveType.ATL && pointCount > 1 && frequencies.IndexOf(frequency) == pointCount - 1 && frequency < 8000)
                    {
                        audiometricCurve.Add(new AudiometricPoint(8000, value, AudiogramPointType.Normal, true));
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to the displayed audiogram, the model and the controller. It then pushes the
        /// current effect once, so the controller starts in step with the display.
        /// </summary>
        private void BindToEvents()
        {
            CurrentlyDisplayedAudiogram.PointChanged += currentlyDisplayedAudiogram_PointChanged;
            Model.PatientAudiogramChanged += _model_PatientAudiogramChanged;
            Controller.UpdateEffectEvent += _controller_UpdateEffectEvent;
            UpdateSoundEffect();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect on a C# event, so initialization
        /// can call this before BindToEvents without stacking subscriptions. This method also
        /// disables the effect for the current side.
        /// </summary>
        private void UnBindFromEvents()
        {
            CurrentlyDisplayedAudiogram.PointChanged -= currentlyDisplayedAudiogram_PointChanged;
            Model.PatientAudiogramChanged -= _model_PatientAudiogramChanged;
            Controller.UpdateEffectEvent -= _controller_UpdateEffectEvent;
            Controller.DisableEffect(CurrentSide);
        }

        /// <summary>
        /// Announces SupportedSide, then moves CurrentSide into it when SupportedSide does not
        /// include the current side.
        /// </summary>
        private void UpdateSideToggles()
        {
            RaisePropertyChanged("SupportedSide");

            if (!SupportedSide.IsSideIncluded(CurrentSide))
            {
                CurrentSide = SupportedSide;
            }

            RaisePropertyChanged("CurrentSide");
        }

        /// <summary>
        /// Entering binaural reloads each ear from the current mode. Then toggles, preset views,
        /// the sound effect and the audiogram are refreshed for the new side.
        /// </summary>
        private void OnCurrentSideChanged()
        {
            if (CurrentSide == FittingSide.Binaural)
            {
                UpdateCurrentlyDisplayedAudiogram(CurrentlyDisplayedAudiogramMode, Side.Right);
                UpdateCurrentlyDisplayedAudiogram(CurrentlyDisplayedAudiogramMode, Side.Left);
            }

            UpdateAudiogramModeToggles();
            UpdateAudiogramPresetViews();
            UpdateSoundEffect();
            UpdateAudiogram();
        }

        /// <summary>
        /// Sums the scores GetPointValue gives at 500, 1000, 2000 and 4000. Each score lies between
        /// 0 and 25, so the total runs from 0 to 100 and is rounded to one decimal with midpoints
        /// away from zero. Example: levels 15, 25, 35 and 60 score 25, 20, 10 and 0, giving 55. A
        /// missing or empty curve gives 0.
        /// </summary>
        private double CalculateArticulationIndex(Side side)
        {
            var curve = CurrentlyDisplayedAudiogram.GetATLCurve(side).Curve;

            if (curve != null && curve.Any())
            {
                var value500 = GetPointValue(500, curve);
                var value1000 = GetPointValue(1000, curve);
                var value2000 = GetPointValue(2000, curve);
                var value4000 = GetPointValue(4000, curve);

                return Math.Round(value500 + value1000 + value2000 + value4000, 1, MidpointRounding.AwayFromZero);
            }

            return 0;
        }

        /// <summary>
        /// Uses the exact level at the frequency or, if that is absent, the spectrum's
        /// interpolation with the default algorithm. Levels up to 20 score 25, levels of 45 or more
        /// score 0, and in between the score is 45 minus the level, so 30 scores 15. The bands meet
        /// at 20, where both rules give 25.
        /// </summary>
        private double GetPointValue(int frequency, AudiogramSpectrum audioCurve)
        {
            double level;
            const double lowerLimit = 20;
            const double upperLimit = 45;
            var pointValue = 0d;

            var spectrum = audioCurve.ToSpectrum();
            if (!spectrum.TryGetValue(frequency, out level))
            {
                level = spectrum.InterpolateForFrequency(frequency, default(InterpolationAlgorithm)).Level;
            }

            if (level <= lowerLimit)
            {
                pointValue = 25;
            }

            if (level >= upperLimit)
            {
                pointValue = 0;
            }

            if (level > lowerLimit && level < upperLimit)
            {
                pointValue = upperLimit - level;
            }

            return pointValue;
        }

        /// <summary>
        /// A binaural request is split into left and then right; a single side is converted to its
        /// ear.
        /// </summary>
        private void UpdateCurrentlyDisplayedAudiogram(HLSAudiogramMode newAudiogramMode, FittingSide side)
        {
            if (side == FittingSide.Binaural)
            {
                UpdateCurrentlyDisplayedAudiogram(newAudiogramMode, Side.Left);
                UpdateCurrentlyDisplayedAudiogram(newAudiogramMode, Side.Right);
                return;
            }

            UpdateCurrentlyDisplayedAudiogram(newAudiogramMode, side.ToSide());
        }

        /// <summary>
        /// Takes one ear's three curves from the normal audiogram, the patient audiogram or that
        /// ear's last preset, then writes them into the displayed audiogram. In APM, if no preset
        /// is remembered for the ear even after the opposite-side fallback, it returns early and
        /// leaves that ear's curves unchanged. Any other mode, including None, throws.
        /// </summary>
        private void UpdateCurrentlyDisplayedAudiogram(HLSAudiogramMode newAudiogramMode, Side side)
        {
            AudiogramSpectrum atlCurve = null;
            AudiogramSpectrum uclCurve = null;
            AudiogramSpectrum boneThresholdCurve = null;

            switch (newAudiogramMode)
            {
                case HLSAudiogramMode.FOV:
                    atlCurve = Model.NormalAudiogram.GetATLCurve(side).Curve;
                    uclCurve = Model.NormalAudiogram.GetUCLCurve(side).Curve;
                    boneThresholdCurve = Model.NormalAudiogram.GetBoneThresholdCurve(side).Curve;
                    break;

                case HLSAudiogramMode.Patient:
                    atlCurve = Model.PatientAudiogram.GetATLCurve(side).Curve;
                    uclCurve = Model.PatientAudiogram.GetUCLCurve(side).Curve;
                    boneThresholdCurve = Model.PatientAudiogram.GetBoneThresholdCurve(side).Curve;
                    break;

                case HLSAudiogramMode.APM:
                    if (GetLastSelectedAudiogramPresetType(side.ToFittingSide()) == AudiogramPresetType.None)
                    {
                        return;
                    }

                    // Presets are read from the audiogram of the ear being filled, as the sound
                    // path does.
                    atlCurve = Model.AudiogramPresets[GetLastSelectedAudiogramPresetType(side.ToFittingSide())].Audiograms[side].AirConductionThresholds;
                    uclCurve = Model.AudiogramPresets[GetLastSelectedAudiogramPresetType(side.ToFittingSide())].Audiograms[side].UncomfortableLevel;
                    boneThresholdCurve = Model.AudiogramPresets[GetLastSelectedAudiogramPresetType(side.ToFittingSide())].Audiograms[side].BoneConductionThresholds;
                    break;

                default:
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Unhandled HLS Audiogram Mode: {0} - {1}", newAudiogramMode, side));
            }

            CurrentlyDisplayedAudiogram.SetATLCurve(side, atlCurve);
            CurrentlyDisplayedAudiogram.SetUCLCurve(side, uclCurve);
            CurrentlyDisplayedAudiogram.SetBoneThresholdCurve(side, boneThresholdCurve);
        }

        private void OnCurrentlyDisplayedAudiogramModeChanged()
        {
            UpdateAudiogramModeToggles();
        }

        /// <summary>
        /// Builds the resource key from the enum name; for example, Normal looks up
        /// AudiogramPresetDescription_Normal.
        /// </summary>
        private string TranslatePresetAudiogramName(AudiogramPresetType audiogramPresetType)
        {
            return UITranslator.GetString(string.Format(CultureInfo.InvariantCulture, "AudiogramPresetDescription_{0}", Enum.GetName(typeof(AudiogramPresetType), audiogramPresetType)));
        }

        /// <summary>
        /// Runs when a point of the displayed audiogram changes. Toggles, the sound effect and the
        /// audiogram are refreshed, and then the side is checked against SupportedSide.
        /// </summary>
        private void OnCurrentlyDisplayedAudiogramChanged()
        {
            UpdateAudiogramModeToggles();
            UpdateSoundEffect();
            UpdateAudiogram();
            UpdateSideToggles();
        }

        /// <summary>
        /// In binaural view with anything but the normal audiogram checked, the ears may differ, so
        /// a single hybrid audiogram is sent. Otherwise the displayed audiogram goes to the current
        /// side, and binaural, which reaches this point only in normal mode, is sent as Right.
        /// </summary>
        private void UpdateSoundEffect()
        {
            if (CouldHaveDifferentAudiogramsPerSideInBinauralView())
            {
                ConstructHybridAudiogramWhichUsesBestHearingFromEachSide();
                return;
            }

            Controller.UpdateEffect(CurrentSide != FittingSide.Binaural ? CurrentSide : FittingSide.Right, CurrentlyDisplayedAudiogram);
        }

        /// <summary>
        /// Starts from the right ear's air conduction points and, at each frequency the right ear
        /// also has, keeps the left level when it is lower. Example: right 40 and left 25 at 1000
        /// give 25. A frequency present only on the left is not added. The hybrid serves as both
        /// ears of a new fitting audiogram sent as Right; with no points, no air conduction curve
        /// is set.
        /// </summary>
        private void ConstructHybridAudiogramWhichUsesBestHearingFromEachSide()
        {
            var hybridAudiogram = new Audiogram();
            var bestPoints = new Dictionary<int, AudiogramPoint>();

            var rightCurve = GetATLCurveFromCurrentlySelectedAudiogram(Side.Right);
            if (rightCurve != null)
            {
                foreach (var point in rightCurve)
                {
                    bestPoints.Add(point.Key, new AudiogramPoint(point.Key, point.Value.Value));
                }
            }

            var leftCurve = GetATLCurveFromCurrentlySelectedAudiogram(Side.Left);
            if (leftCurve != null)
            {
                foreach (var point in leftCurve)
                {
                    if (bestPoints.ContainsKey(point.Key) && bestPoints[point.Key].Value > point.Value.Value)
                    {
                        bestPoints[point.Key] = new AudiogramPoint(point.Key, point.Value.Value);
                    }
                }
            }

            if (bestPoints.Any())
            {
                var hybridCurve = new AudiogramSpectrum(bestPoints.Values);
                hybridAudiogram.AirConductionThresholds = hybridCurve;
            }

            var hybridFittingAudiogram = new FittingAudiogram(hybridAudiogram, hybridAudiogram);
            Controller.UpdateEffect(FittingSide.Right, hybridFittingAudiogram);
        }

        /// <summary>
        /// Follows the checked mode for the sound path: the patient curve, the current side's
        /// preset for this ear, or the normal curve. A preset type missing from the model yields a
        /// curve with level 0 at each Audiogram11 frequency.
        /// </summary>
        private AudiogramSpectrum GetATLCurveFromCurrentlySelectedAudiogram(Side side)
        {
            if (PatientAudiogramChecked)
            {
                return Model.PatientAudiogram.GetATLCurve(side).Curve;
            }

            if (PresetAudiogramChecked)
            {
                if (!Model.AudiogramPresets.ContainsKey(CurrentlySelectedAudiogramPresetType))
                {
                    return new AudiogramSpectrum(SpectrumDefinition.Audiogram11.Frequencies.Select(x => new AudiogramPoint(x, 0)));
                }

                return Model.AudiogramPresets[CurrentlySelectedAudiogramPresetType].Audiograms[side].AirConductionThresholds;
            }

            return Model.NormalAudiogram.GetATLCurve(side).Curve;
        }

        private bool CouldHaveDifferentAudiogramsPerSideInBinauralView()
        {
            return CurrentSide == FittingSide.Binaural && !NormalAudiogramChecked;
        }

        private void OnLastSelectedAudiogramPresetTypeChanged()
        {
            UpdateAudiogramPresetViews();
        }

        /// <summary>
        /// Acts only in Patient mode. If neither ear still has patient data the mode falls back to
        /// FOV, which reloads both ears from the normal audiogram. Each ear in the given side is
        /// then reloaded from patient data when available, or from the normal audiogram when not.
        /// </summary>
        private void DoPatientAudiogramChanged(FittingSide side)
        {
            if (CurrentlyDisplayedAudiogramMode == HLSAudiogramMode.Patient)
            {
                if (SupportedSide == FittingSide.None)
                {
                    CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.FOV;
                }

                if (side.IsSideIncluded(FittingSide.Left))
                {
                    var leftMode = Model.IsPatientAudiogramAvailable(FittingSide.Left) ? HLSAudiogramMode.Patient : HLSAudiogramMode.FOV;
                    UpdateCurrentlyDisplayedAudiogram(leftMode, Side.Left);
                }

                if (side.IsSideIncluded(FittingSide.Right))
                {
                    var rightMode = Model.IsPatientAudiogramAvailable(FittingSide.Right) ? HLSAudiogramMode.Patient : HLSAudiogramMode.FOV;
                    UpdateCurrentlyDisplayedAudiogram(rightMode, Side.Right);
                }
            }
        }

        private bool CompareCurrentlyDisplayedAudiogramMode(HLSAudiogramMode audiogramMode)
        {
            return CurrentlyDisplayedAudiogramMode == audiogramMode;
        }

        /// <summary>
        /// Re-raises all toggle-related bindings. The toggle setters call this even when they
        /// change nothing, so the bound controls reread the actual state.
        /// </summary>
        private void UpdateAudiogramModeToggles()
        {
            RaisePropertyChanged("PatientAudiogramChecked");
            RaisePropertyChanged("PatientEnabled");
            RaisePropertyChanged("NormalAudiogramChecked");
            RaisePropertyChanged("PresetAudiogramChecked");
            RaisePropertyChanged("PresetEnabled");
            RaisePropertyChanged("ShowLeftAudiogram");
            RaisePropertyChanged("ShowRightAudiogram");
        }

        #endregion Private Methods

        /// <summary>
        /// Resets the screen to its starting state: Patient mode if either ear has patient data,
        /// otherwise FOV. The mode is set before the preset map is cleared; that order does not
        /// matter here because neither Patient nor FOV reads the map. Display options and drawing
        /// are switched off, and all three preset entries start at None.
        /// </summary>
        public void RefreshModel()
        {
            if (Model.IsPatientAudiogramAvailable(FittingSide.Right) || Model.IsPatientAudiogramAvailable(FittingSide.Left))
            {
                CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.Patient;
            }
            else
            {
                CurrentlyDisplayedAudiogramMode = HLSAudiogramMode.FOV;
            }

            _lastSelectedAudiogramPresetTypes.Clear();

            DisplayArticulationIndex = false;
            DisplayCommonSounds = false;
            DisplaySpeechSounds = false;
            DisplaySpeechSpectrum = false;
            DrawingMode = DrawingMode.None;

            InitializeLastSelectedAudiogramPresetTypes(FittingSide.Left, AudiogramPresetType.None);
            InitializeLastSelectedAudiogramPresetTypes(FittingSide.Right, AudiogramPresetType.None);
            InitializeLastSelectedAudiogramPresetTypes(FittingSide.Binaural, AudiogramPresetType.None);

            // Moves the side to the only ear the patient audiogram has data for. When both ears or
            // neither have data, the side stays as it is.
            if (!Model.PatientAudiogramHasAudiogramOnSide(FittingSide.Right) && Model.PatientAudiogramHasAudiogramOnSide(FittingSide.Left) && CurrentSide != FittingSide.Left)
            {
                CurrentSide = FittingSide.Left;
            }
            else if (Model.PatientAudiogramHasAudiogramOnSide(FittingSide.Right) && !Model.PatientAudiogramHasAudiogramOnSide(FittingSide.Left) && CurrentSide != FittingSide.Right)
            {
                CurrentSide = FittingSide.Right;
            }

            UpdateAudiogramModeToggles();
            UpdateSoundEffect();
        }

        /// <summary>
        /// Adds the entry when it is missing and overwrites it otherwise.
        /// </summary>
        private void InitializeLastSelectedAudiogramPresetTypes(FittingSide side, AudiogramPresetType audiogramPresetType)
        {
            if (!_lastSelectedAudiogramPresetTypes.ContainsKey(side))
            {
                _lastSelectedAudiogramPresetTypes.Add(side, audiogramPresetType);
                return;
            }

            _lastSelectedAudiogramPresetTypes[side] = audiogramPresetType;
        }

        #region Commands

        /// <summary>
        /// Expects the HearingLossSimulatorView as parameter; any other type fails the cast. When
        /// the model holds a patient audiogram without data, the mode field is cleared directly,
        /// because the property setter ignores None. The three toggles are then set false, which
        /// only re-raises their notifications. A null PatientAudiogram skips this step, since null
        /// compared with false is false.
        /// </summary>
        public void HearingLossSimulatorViewInitialized(object parameter)
        {
            if (Model.PatientAudiogram?.HasAudiogram == false)
            {
                _CurrentDisplayedAudiogramMode = HLSAudiogramMode.None;
                PatientAudiogramChecked = false;
                PresetAudiogramChecked = false;
                NormalAudiogramChecked = false;
            }

            // Unbinding first keeps repeated initialization from stacking handlers.
            UnBindFromEvents();
            BindToEvents();

            DisplayArticulationIndex = false;

            var view = (HearingLossSimulatorView)parameter;
            _drawingUserControl = view._drawingUserControl;
            // Listens for CanUndo changes on the drawing control so that CanUndo here is
            // re-raised. Dispose removes this listener.
            _descriptor = DependencyPropertyDescriptor.FromProperty(DrawingUserControl.CanUndoProperty, typeof(DrawingUserControl));
            _descriptor.AddValueChanged(_drawingUserControl, canUndo_Changed);

            // Only a live copy asks the model to refresh the patient audiogram, before
            // RefreshModel chooses the mode from it.
            if (!_isPrintCopy)
            {
                Model.UpdatePatientAudiogram();
            }

            RefreshModel();
            IsInitialized = true;
        }

        /// <summary>
        /// Lighter initialization for the report. It clears the mode field when the patient
        /// audiogram has data, rebinds events and marks the instance initialized. It does not hook
        /// the drawing control or call RefreshModel.
        /// </summary>
        public void HearingLossSimulatorViewInitializedForReport()
        {
            if (Model.PatientAudiogram.HasAudiogram)
            {
                _CurrentDisplayedAudiogramMode = HLSAudiogramMode.None;
                PatientAudiogramChecked = false;
                PresetAudiogramChecked = false;
                NormalAudiogramChecked = false;
            }

            UnBindFromEvents();
            BindToEvents();
            IsInitialized = true;
        }

        /// <summary>
        /// Expects the clicked ToggleButton, whose Tag carries the preset type; other tags are
        /// ignored. The key setter ignores None and Normal, so the later lookups then use the type
        /// that was already current. A new wrapper is built only to get the preset's brush, and the
        /// popup closes after the brush and tooltip are set.
        /// </summary>
        public void PresetToggleButtonClick(object parameter)
        {
            var toggleButton = (ToggleButton)parameter;

            if (toggleButton.Tag != null && toggleButton.Tag is AudiogramPresetType)
            {
                CurrentlySelectedAudiogramPresetKey = (AudiogramPresetType)toggleButton.Tag;
                TrackData.HLSAudiogramPresetChanged(CurrentlySelectedAudiogramPresetKey.ToString());
                TrackData.HLSActionTaken("Preset Audiogram Clicked");

                var preset = Model.AudiogramPresets[CurrentlySelectedAudiogramPresetKey];
                var wrappedPreset = new WrappedAudiogramPreset(preset, buttonResources);
                PresetFillBrush = wrappedPreset.PresetBrush;
                PresetToolTip = preset.TranslatedDescription;
                IsPopupOpen = false;
            }
        }

        /// <summary>
        /// Logs the click and stops every simulator sound that is playing.
        /// </summary>
        public void StopButtonClick(object parameter)
        {
            TrackData.HLSActionTaken("Stop Sounds Clicked");
            StopSounds(typeof(HearingLossSimulatorSoundTypes));
        }

        /// <summary>
        /// Unchecking a mode toggle only re-raises the toggle bindings, so they show the mode that
        /// is still active.
        /// </summary>
        public void EnforceUncheckedAudiogramModeRulesToggleButtonUnchecked(object parameter)
        {
            UpdateAudiogramModeToggles();
        }

        /// <summary>
        /// Without an attached drawing control it only logs the click. After an undo, CanUndo is
        /// re-raised because the control's undo state may have changed.
        /// </summary>
        public void UndoButtonClick(object parameter)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Undo)");

            if (_drawingUserControl != null)
            {
                _drawingUserControl.Undo();
                RaisePropertyChanged("CanUndo");
            }
        }

        /// <summary>
        /// False when there is no drawing control or when not in drawing mode, whatever the control
        /// itself reports.
        /// </summary>
        public bool CanUndo
        {
            get
            {
                if (_drawingUserControl == null)
                {
                    return false;
                }

                if (_drawingMode == DrawingMode.None)
                {
                    return false;
                }

                return _drawingUserControl.CanUndo;
            }
        }

        public bool IsDrawing
        {
            get { return _drawingMode != DrawingMode.None; }
        }

        /// <summary>
        /// No equality check: every assignment re-raises DrawingMode along with IsDrawing and
        /// CanUndo, which both derive from it.
        /// </summary>
        public DrawingMode DrawingMode
        {
            get { return _drawingMode; }
            set
            {
                _drawingMode = value;
                RaisePropertyChanged("DrawingMode");
                RaisePropertyChanged("IsDrawing");
                RaisePropertyChanged("CanUndo");
            }
        }

        /// <summary>
        /// Created once on first read and reused afterwards.
        /// </summary>
        public DelegateCommand ExitDrawingModeCommand
        {
            get
            {
                if (_exitDrawingModeCommand == null)
                {
                    _exitDrawingModeCommand = new DelegateCommand(ExitDrawingMode);
                }

                return _exitDrawingModeCommand;
            }
        }

        private void ExitDrawingMode(object param)
        {
            DrawingMode = DrawingMode.None;
        }

        public void SideToggleButtonUnChecked(object parameter)
        {
            UpdateSideToggles();
        }

        #endregion Commands

        #region Event Handlers

        private void canUndo_Changed(object sender, EventArgs e)
        {
            RaisePropertyChanged("CanUndo");
        }

        /// <summary>
        /// Sends point changes of the displayed audiogram to the common refresh in
        /// OnCurrentlyDisplayedAudiogramChanged.
        /// </summary>
        private void currentlyDisplayedAudiogram_PointChanged(object sender, EventArgs e)
        {
            OnCurrentlyDisplayedAudiogramChanged();
        }

        /// <summary>
        /// The controller asks for the effect to be recomputed; UpdateSoundEffect chooses between
        /// the hybrid and the single-side effect.
        /// </summary>
        private void _controller_UpdateEffectEvent(object sender, EventArgs e)
        {
            UpdateSoundEffect();
        }

        /// <summary>
        /// Reloads the affected ears for the current side first, then refreshes toggles, sound,
        /// side and the articulation index and curve bindings, so those bindings read the reloaded
        /// curves.
        /// </summary>
        private void _model_PatientAudiogramChanged(object sender, EventArgs e)
        {
            DoPatientAudiogramChanged(CurrentSide);
            UpdateAudiogramModeToggles();
            OnCurrentlyDisplayedAudiogramChanged();
            RaisePropertyChangedForArticulationIndex();
            RaisePropertyChangedForAudiogramCurves();
        }

        #endregion Event Handlers

        #region Property Change Notification

        /// <summary>
        /// Raising these makes the text getters run again, and in a live copy that rewrites the
        /// model's stored texts.
        /// </summary>
        private void RaisePropertyChangedForArticulationIndex()
        {
            RaisePropertyChanged("DisplayArticulationIndex");
            RaisePropertyChanged("ArticulationIndexText");
            RaisePropertyChanged("ArticulationIndexTextLeft");
            RaisePropertyChanged("ArticulationIndexTextRight");
            RaisePropertyChanged("DisplayArticulationIndexPerSide");
            RaisePropertyChanged("DisplayOneArticulationIndex");
        }

        /// <summary>
        /// Refreshes the per-ear point lists and the two single-ear regions after the displayed
        /// curves change.
        /// </summary>
        private void RaisePropertyChangedForAudiogramCurves()
        {
            RaisePropertyChanged("RightAudiogramPoints");
            RaisePropertyChanged("LeftAudiogramPoints");
            RaisePropertyChanged("LeftBCPoints");
            RaisePropertyChanged("RightBCPoints");
            RaisePropertyChanged("RightAudiogramPointsNoResponse");
            RaisePropertyChanged("LeftAudiogramPointsNoResponse");
            RaisePropertyChanged("LeftBCPointsNoResponse");
            RaisePropertyChanged("RightBCPointsNoResponse");
            RaisePropertyChanged("RegionAboveLeftAudiogram");
            RaisePropertyChanged("RegionAboveRightAudiogram");
        }

        #endregion Property Change Notification
    }
}
