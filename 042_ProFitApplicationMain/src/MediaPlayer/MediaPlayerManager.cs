/*
 * Lazily creates one shared manager that owns the main media player, a second player for
 * hearing-loss-simulator sounds, and the view model the media player dialog binds to.
 * Initialization runs on the WPF dispatcher thread. It wires play tracking and the preferences
 * launch, and it resets playback whenever audio file category data changes. ShowMediaPlayer keeps
 * at most one non-modal dialog open, and that dialog's close handler stops playback and clears the
 * showing flag. Play and Stop run the view model's commands and raise PlayStateChanged. PlayState
 * is derived from the player's recording, paused and playing flags.
 */
using NAudio.CoreAudioApi;
using ProFit.Application.GlobalViews.AudioFiles;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Application.Main.Menu;
using ProFit.Application.TechnicalToolbox;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProFit.Application.Main.MediaPlayer
{
    public class MediaPlayerManager : PropertyChangedViewModel
    {
        /// <summary>
        /// Shared instance, created and initialized by the first read of Instance; HasInstance lets
        /// callers test for it without creating it.
        /// </summary>
        private static MediaPlayerManager _instance;

        private MediaPlayerView _mediaPlayerView;
        private NAudioMediaPlayer _mediaPlayer;
        private WPFDialog _mediaPlayerDialog;
        private MediaViewModel _mediaViewModel;
        private AudioFilesManagementManager _audioFilesManagement;

        private bool _isMediaPlayerShowing = false;
        public event EventHandler IsMediaPlayerShowingChanged;

        public static MediaPlayerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MediaPlayerManager();
                    _instance.Initialize();
                }
                return _instance;
            }
        }

        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        private MediaPlayerManager()
        {
        }

        /// <summary>
        /// Must run on the UI dispatcher thread; a call from any other thread is marshalled there
        /// synchronously with Invoke, and the original call then returns without repeating the
        /// work.
        /// </summary>
        private void Initialize()
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(Initialize);
                return;
            }

            _audioFilesManagement = AudioFilesManagementManager.Instance;
            _mediaPlayer = new NAudioMediaPlayer(false);

            // The recording name is a format string with a {0} placeholder, rooted in the system
            // temp folder and handed to the player view model.
            _mediaViewModel = new MediaViewModel(
                new MediaPlayerViewModel(_mediaPlayer, Path.Combine(Path.GetTempPath(), "ProFitRecording{0}.wav")),
                new MediaSelectorViewModel(_audioFilesManagement.Categories),
                new WaveFormViewModel(_mediaPlayer));
            _mediaViewModel.LaunchAudioFileManagementPreferences += OnLaunchAudioFileManagementPreferences;
            _mediaViewModel.MediaPlayer.Played += OnPlayed;

            // Any category data change triggers Reset, which stops playback and reloads the
            // selector's category list.
            _audioFilesManagement.CategoryDataChanged += AudioFilesManagement_CategoryDataChanged;
        }

        /// <summary>
        /// Sends one tracking record per play with location "Dialog"; custom audio files are
        /// reported as "CUSTOM" instead of their ID.
        /// </summary>
        private void OnPlayed(object sender, EventArgs e)
        {
            MediaPlayerData data = new MediaPlayerData { PlayLocation = "Dialog" };

            if (MediaViewModel.MediaSelector.SelectedAudioFile.IsCustomAudioFile)
            {
                data.FilePlayed = "CUSTOM";
            }
            else
            {
                data.FilePlayed = MediaViewModel.MediaSelector.SelectedAudioFile.ID;
            }

            TrackData.TrackMediaPlayer(data);
        }

        private void OnLaunchAudioFileManagementPreferences(object sender, EventArgs e)
        {
            MenuManager.Instance.GetCommand(MenuItemId.Preferences_AudioFileMgmt).Execute(null);
        }

        public MediaViewModel MediaViewModel => _mediaViewModel;

        private void AudioFilesManagement_CategoryDataChanged(object sender, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// A second call while the dialog is open does not create another one; it only restores a
        /// minimized dialog to Normal.
        /// </summary>
        public void ShowMediaPlayer()
        {
            if (IsMediaPlayerShowing)
            {
                if (_mediaPlayerDialog.WindowState == System.Windows.WindowState.Minimized)
                {
                    _mediaPlayerDialog.WindowState = System.Windows.WindowState.Normal;
                }

                return;
            }

            // Set before the dialog is built; the Closed handler below sets it back to false.
            IsMediaPlayerShowing = true;
            ProFitController.Instance.View.SetCursor(CursorType.Wait);

            // The wait cursor set above is restored in finally, even when building or showing the
            // dialog throws.
            try
            {
                _mediaPlayerView = new MediaPlayerView();
                _mediaPlayerDialog = new WPFDialog
                {
                    Content = _mediaPlayerView,
                    Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MediaPlayer_Title),
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                    ResizeMode = System.Windows.ResizeMode.CanMinimize,
                    ShowInTaskbar = true
                };
                _mediaPlayerDialog.SetValue(AutomationProperties.AutomationIdProperty, "MediaPlayerDialog");
                _mediaPlayerView.DataContext = _mediaViewModel;
                // Closing stops playback and clears the flag, so the next ShowMediaPlayer call
                // builds a fresh view and dialog.
                _mediaPlayerDialog.Closed += (sender, e) =>
                {
                    MediaViewModel.MediaPlayer.StopCommand.Execute(null);
                    IsMediaPlayerShowing = false;
                };

                _mediaPlayerDialog.ShowNonModal(ProFitController.Instance.View);
            }
            finally
            {
                ProFitController.Instance.View.RestoreCursor(CursorType.Wait);
            }
        }

        /// <summary>
        /// The setter raises IsMediaPlayerShowingChanged only when the value actually changes.
        /// </summary>
        public bool IsMediaPlayerShowing
        {
            get
            {
                return _isMediaPlayerShowing;
            }
            private set
            {
                if (_isMediaPlayerShowing != value)
                {
                    _isMediaPlayerShowing = value;
                    IsMediaPlayerShowingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Does nothing, and raises no event, when the state is Playing or Recording.
        /// </summary>
        public void Play()
        {
            if (CanPlay(null))
            {
                _mediaViewModel.MediaPlayer.PlayCommand.Execute(null);
                OnPlayStateChanged();
            }
        }

        /// <summary>
        /// True only for Stopped and Paused.
        /// </summary>
        private bool CanPlay(object o)
        {
            var playState = PlayState;
            return playState == PlayState.Stopped || playState == PlayState.Paused;
        }

        /// <summary>
        /// Goes straight to the player, bypassing the view model commands, so PlayStateChanged is
        /// not raised.
        /// </summary>
        public void PlaySoundsSequentially(IEnumerable<string> wavFilePaths)
        {
            _mediaPlayer.PlaySequence(wavFilePaths);
        }

        private NAudioMediaPlayer _mediaPlayerHls;
        /// <summary>
        /// The simulator player is created with true on first use by any simulator method and is
        /// kept for later calls.
        /// </summary>
        private NAudioMediaPlayer MediaPlayerHls => _mediaPlayerHls ?? (_mediaPlayerHls = new NAudioMediaPlayer(true));


        public void PlayHearingLossSimulatorSoundFile(string fileName)
        {
           MediaPlayerHls.AddMixedSound(fileName);
        }

        public void StopHearingLossSimulatorSoundFile(string fileName)
        {
            MediaPlayerHls.RemoveMixedSound(fileName);
        }

        /// <summary>
        /// The same gains go to both players, so a sound playing on the main player is also
        /// affected.
        /// </summary>
        public void ApplyHearingLossSimulatorGainOrLoss(float[] gains)
        {
            MediaPlayerHls.ApplyMixEffectGainsInDb(gains);
            // Also apply HLS for any playing "normal" sound:
            _mediaPlayer?.ApplyMixEffectGainsInDb(gains);
        }

        public void StopAllHearingAidSimulatorSoundFiles()
        {
            MediaPlayerHls.StopPlayingMixedSounds();
        }

        /// <summary>
        /// Raises PlayStateChanged every time, even when nothing was playing.
        /// </summary>
        public void Stop()
        {
            _mediaViewModel.MediaPlayer.StopCommand.Execute(null);
            OnPlayStateChanged();
        }

        public void Reset()
        {
            Stop();
            _mediaViewModel.MediaSelector.RefreshCategoryList();
        }

        /// <summary>
        /// Close fires the Closed handler attached in ShowMediaPlayer, which stops playback and
        /// resets IsMediaPlayerShowing.
        /// </summary>
        public void ForceShutdownMediaPlayerDialog()
        {
            if (IsMediaPlayerShowing)
            {
                _mediaPlayerDialog.Close();
            }
        }

        /// <summary>
        /// The checks run in priority order: Recording, then Paused, then Playing. For example, a
        /// player reporting both IsPaused and IsPlaying is returned as Paused.
        /// </summary>
        public PlayState PlayState
        {
            get
            {
                if (MediaViewModel.MediaPlayer.IsRecording)
                {
                    return PlayState.Recording;
                }

                if (MediaViewModel.MediaPlayer.IsPaused)
                {
                    return PlayState.Paused;
                }

                if (MediaViewModel.MediaPlayer.IsPlaying)
                {
                    return PlayState.Playing;
                }

                return PlayState.Stopped;
            }
        }

        public event EventHandler PlayStateChanged;
        private void OnPlayStateChanged()
        {
            PlayStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing for a null or empty ID. The selection changes only when the player is
        /// neither playing nor paused, so current playback is left alone. The dialog opens only
        /// when showMediaPlayerDialog is true.
        /// </summary>
        public void ShowFromExpertAssistant(string audioFileID, bool showMediaPlayerDialog)
        {
            if (string.IsNullOrEmpty(audioFileID))
            {
                return;
            }

            if (!MediaViewModel.MediaPlayer.IsPlayingOrPaused)
            {
                Category category = MediaViewModel.MediaSelector.CategoryList.FirstOrDefault(f => f.ID == "List All");
                // First throws InvalidOperationException when no file in the "List All" category
                // has this ID.
                AudioFile audio = category.AudioFiles.First(f => f.ID == audioFileID);
                MediaViewModel.MediaSelector.SelectAudioFile(category, audio);
            }

            if (showMediaPlayerDialog)
            {
                ShowMediaPlayer();
            }
        }
        
        public void RemoveRecordings()
        {
            MediaViewModel.MediaSelector.RemoveRecordings();
        }

        private const string RECORDING_FILENAME = "InspireRecording{0}.wav";

        /// <summary>
        /// True only when the default multimedia render endpoint exists and its state is Active.
        /// Any exception from the device lookup is logged and yields false.
        /// </summary>
        public static bool IsSoundCardValid
        {
            get
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    try
                    {
                        using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))
                        {
                            return device.State == DeviceState.Active;
                        }
                    }
                    catch (Exception exc)
                    {
                        BasicLogManager.GetLogger(typeof(MediaPlayerManager)).Error("Error checking sound card validity.", exc);
                        return false;
                    }
                }
            }
        }
    }
}
