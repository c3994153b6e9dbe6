/*
 * View model for the Expert Assistant page. It holds one ExpertAssistantModel, built for the
 * current preset from the host hearing aids of both ears. Activation subscribes to preset changes,
 * undo-stack changes and the environment position of the watched preset on each ear; deactivation
 * detaches them. Any of these events runs the preset handler, which rebuilds the model when the
 * preset index differs, re-attaches its handlers and recomputes Enabled. Selecting a complaint
 * action can start a matching sound clip in the media player, unless an undo or redo is running.
 */
using ProFit.Framework.Utils;
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System;
using System.ComponentModel.Composition;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.MVC;
using ProFit.Framework.Undo;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.ExpertAssistant
{
    /// <summary>
    /// NonShared creation means each import gets its own view model, and therefore its own model
    /// and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExpertAssistantViewModel : BinauralFittingViewModel
    {
        private ExpertAssistantModel _model;
        /// <summary>
        /// Source and store of the "launch media player automatically" preference, read when a
        /// model is built and written when the model's flag changes.
        /// </summary>
        private GeneralTabUserPreferencesFacade _userPreferencesGeneral;
        private FittingModel _fittingModel;

        protected readonly IMediaPlayerService _mediaPlayerService;
        protected readonly IUndoService _undoService;

        [ImportingConstructor]
        public ExpertAssistantViewModel(FittingModel fittingModel, IFittingViewModelContext context,
            IUndoService undoService,
            IMediaPlayerService mediaPlayerService) : base(context)
        {
            _fittingModel = fittingModel;
            _userPreferencesGeneral = new GeneralTabUserPreferencesFacade();
            _undoService = undoService;
            _mediaPlayerService = mediaPlayerService;
        }

        /// <summary>
        /// Takes both ears' host hearing aids from the current fitting controller at call time;
        /// either may be null. The new model starts with the stored auto-launch preference.
        /// </summary>
        private void SetModel(int presetIndex)
        {
            var leftVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Left);
            var rightVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Right);

            Model = new ExpertAssistantModel(leftVha, rightVha, _undoService, CustomCallback,
                ViewModelContext.EventTransactionManager, presetIndex)
            {
                LaunchMediaPlayerAutomatically = _userPreferencesGeneral.LaunchMediaPlayerAutomatically
            };
        }

        /// <summary>
        /// Only ChangeFeedback is handled, by navigating to the feedback canceller page; any other
        /// action throws.
        /// </summary>
        private void CustomCallback(ExpertAssistantCustomAction action)
        {
            if (action == ExpertAssistantCustomAction.ChangeFeedback)
            {
                ViewModelContext.NavigationServices.NavigateToFeedbackCanceller.Execute(null);
            }
            else
            {
                throw new Exception($"Expert Assistant Custom Action {action} not understood");
            }
        }

        /// <summary>
        /// Only a change of the selected action starts playback; other selection property changes
        /// are ignored.
        /// </summary>
        private void OnSelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExpertAssistantSelection.Action))
            {
                RunMediaPlayer();
            }
        }

        /// <summary>
        /// The preference is written and committed before playback is attempted, so turning
        /// auto-launch on plays the current complaint's clip straight away.
        /// </summary>
        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExpertAssistantModel.LaunchMediaPlayerAutomatically))
            {
                _userPreferencesGeneral.LaunchMediaPlayerAutomatically = Model.LaunchMediaPlayerAutomatically;
                //Commit the changes in the preferences
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true); // true = commitAllProviders

                if (Model.LaunchMediaPlayerAutomatically)
                    RunMediaPlayer();
            }
        }

        private void OnUndoStackChanged(object sender, EventArgs e)
        {
            Model.OnUndoStackChanged();
        }

        /// <summary>
        /// Skipped during undo or redo, so restoring earlier selections does not start audio. The
        /// clip plays automatically if the player is already showing or auto-launch is on.
        /// </summary>
        protected void RunMediaPlayer()
        {
            if (_undoService.IsUndoInProcess || _undoService.IsRedoInProcess)
                return;

            // Runs only when the selection holds a ComplaintViewModel; a null model, null
            // selection or other selection type plays nothing.
            if (Model?.Selection?.Complaint is ComplaintViewModel complaintViewModel)
            {
                bool autoPlay = _mediaPlayerService.MediaPlayerShowing ||
                                _userPreferencesGeneral.LaunchMediaPlayerAutomatically;
                string audioFile;
                switch (complaintViewModel.Complaint.AudioFile)
                {
                    case ExpertAssistantAudioFile.AirPlane:
                        audioFile = "Airplane";
                        break;
                    case ExpertAssistantAudioFile.Birds:
                        audioFile = "Birds";
                        break;
                    case ExpertAssistantAudioFile.Coins:
                        audioFile = "Coins";
                        break;
                    case ExpertAssistantAudioFile.Crowd:
                        audioFile = "Crowd";
                        break;
                    case ExpertAssistantAudioFile.Dishes:
                        audioFile = "Dishes";
                        break;
                    case ExpertAssistantAudioFile.DoorSlam:
                        audioFile = "DoorSlam";
                        break;
                    case ExpertAssistantAudioFile.FemaleLSNR:
                        audioFile = "FemaleLSNR";
                        break;
                    case ExpertAssistantAudioFile.Keys:
                        audioFile = "Keys";
                        break;
                    case ExpertAssistantAudioFile.MaleFemale:
                        audioFile = "MaleFemale";
                        break;
                    case ExpertAssistantAudioFile.MaleFemaleLSNR:
                        audioFile = "MaleFemaleLSNR";
                        break;
                    case ExpertAssistantAudioFile.MaleLSNR:
                        audioFile = "MaleLSNR";
                        break;
                    case ExpertAssistantAudioFile.MusicClassical:
                        audioFile = "MusicClassical";
                        break;
                    case ExpertAssistantAudioFile.Party:
                        audioFile = "Party";
                        break;
                    case ExpertAssistantAudioFile.Rain:
                        audioFile = "Rain";
                        break;
                    case ExpertAssistantAudioFile.RestaurantSoft:
                        audioFile = "RestaurantSoft";
                        break;
                    case ExpertAssistantAudioFile.Siren:
                        audioFile = "Siren";
                        break;
                    case ExpertAssistantAudioFile.WaterFaucet:
                        audioFile = "WaterFaucet";
                        break;
                    // An audio file value not listed above is passed on as an empty name.
                    default:
                        audioFile = string.Empty;
                        break;
                }

                _mediaPlayerService.DoPlayFromExpertAssistant(audioFile, autoPlay);
            }
        }

        private void Model_HistoryListChanged(object sender, EventArgs e)
        {
            // HasAdjustments is derived from the history list, so bindings are told to re-read it.
            RaisePropertyChanged(nameof(HasAdjustments));
        }

        protected override void SetActive()
        {
            // The preset handler is called directly with the current index, so the model is
            // created on first activation, or brought up to date with any preset change made while
            // the page was inactive.
            _fittingModel.PresetChanged += OnFittingModelPresetChanged;
            // SetInactive removed the watched program's listener; a model kept from an earlier
            // activation gets it back before the preset handler compares the index.
            if (Model != null)
                AddProgramChangeListener(Model.PresetIndex);
            OnFittingModelPresetChanged(_fittingModel.CurrentPresetIndex, Framework.Components.FittingSide.Binaural);
            ((Framework.Undo.UndoManager)GlobalFittingData.Instance.UndoMgr).UndoStackChanged += OnUndoStackChanged;

            base.SetActive();
        }

        /// <summary>
        /// Relies on Model having been set by an earlier SetActive; it removes the listener for the
        /// model's own preset index, matching the one added for it.
        /// </summary>
        protected override void SetInactive()
        {
            RemoveProgramChangeListener(Model.PresetIndex);

            _fittingModel.PresetChanged -= OnFittingModelPresetChanged;
            Model.PropertyChanged -= OnModelPropertyChanged;
            Model.HistoryListChanged -= Model_HistoryListChanged;
            Model.Selection.PropertyChanged -= OnSelectionChanged;
            ((Framework.Undo.UndoManager)GlobalFittingData.Instance.UndoMgr).UndoStackChanged -= OnUndoStackChanged;
            base.SetInactive();
        }

        /// <summary>
        /// Attaches the listener on both ears; a missing hearing aid on either side is skipped.
        /// </summary>
        private void AddProgramChangeListener(int programIndex)
        {
            var leftVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Left);
            var rightVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Right);

            AddProgramChangeListener(leftVha, programIndex);
            AddProgramChangeListener(rightVha, programIndex);
        }

        private void RemoveProgramChangeListener(int programIndex)
        {
            var leftVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Left);
            var rightVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Right);

            RemoveProgramChangeListener(leftVha, programIndex);
            RemoveProgramChangeListener(rightVha, programIndex);
        }

        /// <summary>
        /// Listens to the Environment adjustment of the given preset in the hearing aid's
        /// environments feature; the index must be valid for FeaturePresets.
        /// </summary>
        private void AddProgramChangeListener(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha, int programIndex)
        {
            if (vha != null)
                vha
                    .GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>()
                    .FeaturePresets[programIndex]
                    .Environment
                    .PositionChanged += OnEnvironmentPositionChanged;
        }

        private void RemoveProgramChangeListener(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha,
            int programIndex)
        {
            if (vha != null)
                vha
                    .GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>()
                    .FeaturePresets[programIndex]
                    .Environment
                    .PositionChanged -= OnEnvironmentPositionChanged;
        }

        /// <summary>
        /// An environment change keeps the same preset index, so the handler only re-attaches
        /// handlers, resets the selection side and recomputes Enabled.
        /// </summary>
        private void OnEnvironmentPositionChanged(object sender,
            PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
        {
            OnFittingModelPresetChanged(Model.PresetIndex, SupportedSide);
        }

        /// <summary>
        /// Three cases. With no model, it listens to the new preset and builds the model. With a
        /// different index, it detaches the old model, moves the environment listener and builds a
        /// new model. With the same index, it keeps the current model.
        /// </summary>
        private void OnFittingModelPresetChanged(int memoryIndex, Framework.Components.FittingSide side)
        {
            if (Model == null)
            {
                AddProgramChangeListener(memoryIndex);
                SetModel(memoryIndex);
            }
            else if (Model.PresetIndex != memoryIndex)
            {
                Model.PropertyChanged -= OnModelPropertyChanged;
                Model.HistoryListChanged -= Model_HistoryListChanged;
                Model.Selection.PropertyChanged -= OnSelectionChanged;

                // The listener for the new index is added before the one for the old index is
                // removed; both are on the same handler and different presets.
                AddProgramChangeListener(memoryIndex);
                RemoveProgramChangeListener(Model.PresetIndex);

                SetModel(memoryIndex);
            }

            // This re-subscribe runs even when the index has not changed, so the same model's
            // earlier handlers are removed first and each stays attached once.
            Model.Selection.Side = CurrentSide;
            Model.PropertyChanged -= OnModelPropertyChanged;
            Model.PropertyChanged += OnModelPropertyChanged;
            Model.HistoryListChanged -= Model_HistoryListChanged;
            Model.HistoryListChanged += Model_HistoryListChanged;
            Model.Selection.PropertyChanged -= OnSelectionChanged;
            Model.Selection.PropertyChanged += OnSelectionChanged;

            var leftVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Left);
            var rightVha = AppController.Instance.SessionController.FittingController.Model
                .GetHostVirtualHearingAid(Side.Right);
            // Enabled needs the current preset enabled and at least one present ear whose preset
            // is not a dedicated music preset. For example, left absent and right a music preset
            // gives false.
            Model.Enabled = _fittingModel.IsCurrentPresetEnabled &&
                            (leftVha != null && !PresetUtils.IsDedicatedMusicPreset(leftVha, memoryIndex) ||
                             rightVha != null && !PresetUtils.IsDedicatedMusicPreset(rightVha, memoryIndex));
        }

        /// <summary>
        /// Keeps the selection's side in step with the page side before the base raises its own
        /// change.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            Model.Selection.Side = CurrentSide;
            base.OnSideChanged(e);
        }

        public ExpertAssistantModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        /// <summary>
        /// With a null model the lifted comparison of null &gt; 0 is false, so no adjustments are
        /// reported.
        /// </summary>
        public bool HasAdjustments => Model?.HistoryList.Count > 0;
    }

    /// <summary>
    /// Read-only pairing of a history action with the fitting side it applied to.
    /// </summary>
    public class HistoryViewModel
    {
        public HistoryViewModel(ActionViewModel action, Framework.Components.FittingSide side)
        {
            Action = action;
            Side = side;
        }

        public ActionViewModel Action { get; }

        public Framework.Components.FittingSide Side { get; }
    }
}
