using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Controls.CustomMessageCore;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Framework.Components;
using Shared.Framework.MVVM;
using CommonStrings = ProFitStringEnums.ProFitStringKeys;
using System.Text;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Wraps an IMediaPlayer for playback and recording. IsPlaying, IsPaused and IsRecording drive
    /// CanPlay, CanRecord and CanStop and the command enablement.
    /// </summary>
    public class MediaPlayerViewModel : PropertyChangedViewModel
    {
        public class RecordingCompletedEventArgs : EventArgs
        {
            public RecordingCompletedEventArgs(int index, string path)
            {
                RecordingIndex = index;
                Path = path;
            }
            
            public int RecordingIndex { get; }
            public string Path { get; }
        }
        public event EventHandler<RecordingCompletedEventArgs> RecordingCompleted;
        public event EventHandler Played;

        private string _filePath;
        private readonly string _recordingFilePathPattern;
        private readonly IMediaPlayer _mediaPlayer;
        private readonly DispatcherTimer _playingTimer;
        /// <summary>
        /// Static, so recording numbers keep counting up across every instance in the process, and
        /// the first recording is 1. Interlocked keeps increments atomic.
        /// </summary>
        private static int _recordIndex;
        private bool _isPlaying;
        private bool _isPaused;
        private bool _isRecording;

        private RecordingCompletedEventArgs _recordingEventArgs;


        /// <summary>
        /// Initializes a new instance of the <see cref="MediaPlayerViewModel"/> class.
        /// </summary>
        /// <param name="mediaPlayer">The media player.</param>
        /// <param name="recordingFilePathPattern">The file path pattern for recording. Must be valid for String.Format.</param>
        public MediaPlayerViewModel(IMediaPlayer mediaPlayer, String recordingFilePathPattern)
        {
            // Creates the recordings folder up front so that Record does not fail on a missing
            // directory. A pattern with no directory part uses the working directory.
            string directory = Path.GetDirectoryName(recordingFilePathPattern);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            _recordingFilePathPattern = recordingFilePathPattern;

            _mediaPlayer = mediaPlayer;
            _mediaPlayer.CurrentPositionChanged += MediaPlayerOnCurrentPositionChanged;
            _mediaPlayer.InputLevelChanged += MediaPlayerOnInputLevelChanged;

            // The MediaElement doesn't fire a event when the time passes, so we need to create our own timer.
            _playingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100), IsEnabled = false };
            _playingTimer.Tick += OnPlayTimerTick;

            _mediaPlayer.MediaChanged += OnMediaChanged;
            _mediaPlayer.RecordingComplete += OnRecordingComplete;
        }

        private void MediaPlayerOnInputLevelChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("InputLevel");
        }

        private void MediaPlayerOnCurrentPositionChanged(object sender, EventArgs eventArgs)
        {
            // Subscribe to this event so we can catch updates from SeekCommands and the sliders.
            OnPropertyChanged("CurrentPosition");
        }

        /// <summary>
        /// Updates the play state.
        /// </summary>
        private void UpdatePlayState()
        {
            // issues/69 - if one of the commands was never created (like pause or stop) dont call it's update because there could be nothing attached to this event.

            if(_playCommand != null)
                _playCommand.FireCanExecuteChanged();
            if(_pauseCommand != null)
                _pauseCommand.FireCanExecuteChanged();
            if(_stopCommand != null)
                _stopCommand.FireCanExecuteChanged();
            if(_recordCommand != null)
                _recordCommand.FireCanExecuteChanged();
        }

        private void OnMediaChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("CurrentPosition");
            OnPropertyChanged("Duration");
        }

        private void OnPlayTimerTick(object sender, EventArgs eventArgs)
        {
            // disable the timer when we are no longer playing
            if (!_isPlaying)
            {
                _playingTimer.Stop();
            }

            // force a refresh on the currentPosition - use case is when media plays off the end of the file
            OnPropertyChanged("CurrentPosition");
        }

        /// <summary>
        /// Gets the duration of the media.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan Duration
        {
            get
            {
                return _mediaPlayer.Duration;
            }
        }

        /// <summary>
        /// Gets or sets the current position.
        /// </summary>
        /// <value>The current position.</value>
        public TimeSpan CurrentPosition
        {
            get
            {
                return _mediaPlayer.CurrentPosition;
            }
            set
            {
                // Assigning the same position is skipped, so no redundant seek or notification
                // happens.
                if (_mediaPlayer.CurrentPosition != value)
                {
                    var oldCurrentPosition = _mediaPlayer.CurrentPosition;

                    // The current position is exposed by the primary IMediaPlayer interface.
                    _mediaPlayer.CurrentPosition = value;

                    // since there are a few cases where the IMediaPlayer can modify the position, lets make sure the new position is different.
                    if (_mediaPlayer.CurrentPosition != oldCurrentPosition)
                    {
                        OnPropertyChanged("CurrentPosition");
                    }
                }
            }
        }
      
        /// <summary>
        /// Gets the volume min.
        /// </summary>
        /// <value>The volume min.</value>
        public int VolumeMin
        {
            get
            {
                return _mediaPlayer.VolumeMin;
            }
        }

        /// <summary>
        /// Gets the volume max.
        /// </summary>
        /// <value>The volume max.</value>
        public int VolumeMax
        {
            get
            {
                return _mediaPlayer.VolumeMax;
            }
        }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        public int Volume
        {
            get
            {
                return _mediaPlayer.Volume;
            }
            set
            {
                // The volume is compared after it is set because the player may clamp the value.
                // For example, asking for 120 when VolumeMax is 100 may leave 100, and if it was
                // already 100 no event is raised.
                int oldVolume = _mediaPlayer.Volume;
                _mediaPlayer.Volume = value;
                if (_mediaPlayer.Volume != oldVolume)
                {
                    OnPropertyChanged("Volume");
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {           
                // only set the property if value has changed
                if (SetProperty(ref _filePath, value, "FilePath"))
                {
                    // Allow the video player to verify the path and load.
                    _mediaPlayer.MediaPath = value;

                    // When the file changes then check if we should be able to play/stop.
                    OnPropertyChanged("CanPlay");

                    // issues/191 - MediaModel will always assume a file has been selected and MediaPlayerView needs to respond to the property change with an update on the play state.
                    UpdatePlayState();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is playing.
        /// </summary>
        /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                if (SetProperty(ref _isPlaying, value, "IsPlaying"))
                {
                    // Playing and paused are exclusive, so starting playback clears IsPaused.
                    // Stopping does not set it.
                    if (value)
                    {
                        IsPaused = false;
                    }

                    // Every derived property that depends on IsPlaying is raised here, because
                    // those properties have no setters of their own.
                    OnPropertyChanged("CanPlay");
                    OnPropertyChanged("CanRecord");
                    OnPropertyChanged("CanStop");
                    OnPropertyChanged("IsPlayingOrPaused");
                    UpdatePlayState();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is playing or paused.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is playing; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlayingOrPaused
        {
            get
            {
                return IsPlaying || IsPaused;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is paused.
        /// </summary>
        /// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                if (SetProperty(ref _isPaused, value, "IsPaused"))
                {
                    OnPropertyChanged("IsPlayingOrPaused");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is recording.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is recording; otherwise, <c>false</c>.
        /// </value>
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                if (SetProperty(ref _isRecording, value, "IsRecording"))
                {
                    OnPropertyChanged("CanRecord");
                    OnPropertyChanged("CanPlay");
                    OnPropertyChanged("CanStop");
                    UpdatePlayState();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can record.
        /// </summary>
        public bool CanRecord
        {
            get
            {
                return !IsRecording && !IsPlaying;
            }
        }

        private DelegateCommand _recordCommand;  

        /// <summary>
        /// Gets the record command.
        /// </summary>
        public ICommand RecordCommand
        {
            get
            {
                // Recording is only attempted when the player reports that audio recording is
                // enabled; otherwise an error box is shown.
                return _recordCommand ?? (_recordCommand = new DelegateCommand((o) =>
                {
                    if (_mediaPlayer.IsAudioRecordingEnabled())
                    {
                        // The index is taken before Record is called, so a failed attempt still
                        // uses up a number.
                        var recordIndex = Interlocked.Increment(ref _recordIndex);
                        // The pattern is formatted with the index as {0} using the invariant
                        // culture. For example, "rec{0}.wav" with index 3 gives "rec3.wav".
                        _recordingEventArgs = new RecordingCompletedEventArgs(recordIndex, String.Format(CultureInfo.InvariantCulture, _recordingFilePathPattern, recordIndex));
                        try
                        {
                            _mediaPlayer.Record(_recordingEventArgs.Path);
                            IsRecording = true;
                        }
                        catch (Exception ex)
                        {
                            // The field is written directly, so no change notifications are
                            // raised. IsRecording has not yet become true on this path.
                            _isRecording = false;
                            BasicLogManager.GetLogger("MediaPlayerViewModel").Info("Error recording a file", ex);
                            // The message box is queued on the UI dispatcher, so it is not shown
                            // inside the command call.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(CommonStrings.MediaPlayerView_UnableToRecordMessage),
                                        UITranslator.GetString(CommonStrings.String_Error),
                                        MessageBoxButtons.OK,
                                        CustomMessageBoxIcon.None);
                                }));
                        }
                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(CommonStrings.MediaPlayerView_UnableToRecordMessage),
                                    UITranslator.GetString(CommonStrings.String_Error),
                                    MessageBoxButtons.OK,
                                    CustomMessageBoxIcon.None);
                            }));
                    }
                }, (o) =>
                {
                    return CanRecord;
                }));
            }
        }

        /// <summary>
        /// Executes when recording has completed.
        /// </summary>
        private void OnRecordingComplete(object sender, EventArgs eventArgs)
        {
            // The name shown uses the current value of the shared counter, which may have moved on
            // if a later recording was started since.
            string innerText = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(CommonStrings.MediaPlayerView_Scenario_Name_Format), _recordIndex.ToString(CultureInfo.CurrentCulture));

            StringBuilder dialogText = new StringBuilder();
            dialogText.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}.", UITranslator.GetString(CommonStrings.MediaPlayerView_RecordingCompletedMessage1), innerText));
            dialogText.Append(string.Format(CultureInfo.InvariantCulture, "{0} ", UITranslator.GetString(CommonStrings.MediaPlayerView_RecordingCompletedMessage2)));
            dialogText.AppendLine(UITranslator.GetString(CommonStrings.MediaPlayerView_RecordingCompletedMessage3));

            // The message box is queued on the dispatcher, while RecordingCompleted below is
            // raised at once on the calling thread.
            System.Windows.Application.Current.
                Dispatcher.BeginInvoke(
                new Action(() =>
                {

                    SimpleCustomWpfMessageBox.Show(dialogText.ToString(),
                        UITranslator.GetString(CommonStrings.Generic_Info),
                        MessageBoxButtons.OK,
                        CustomMessageBoxIcon.None);
                }));

            // This passes the arguments from the last Record call; it is null if recording never
            // started in this instance.
            RecordingCompleted?.Invoke(this, _recordingEventArgs);
        }

        public bool IsPlayableFile(string audioFilePath)
        {
            // Passes true for the second argument, unlike CanPlay and the play command, which pass
            // false.
            return _mediaPlayer.CanPlay(audioFilePath, true);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can play.
        /// </summary>
        public bool CanPlay
        {
            get
            {
                // Asks the player on every read, so CanPlay is only re-evaluated by the UI when
                // one of the notifications above raises it.
                return !IsRecording && !IsPlaying && _mediaPlayer.CanPlay(_filePath, false);
            }
        }

        private DelegateCommand _playCommand; 

        /// <summary>
        /// Gets the play command.
        /// </summary>
        public ICommand PlayCommand
        {
            get
            {
                return _playCommand ?? (_playCommand = new DelegateCommand((o) =>
                {
                    if (_mediaPlayer.CanPlay(_filePath, false))
                    {
                        // Force updates to the media player's state if it has changed.
                        if (_mediaPlayer.MediaPath != _filePath)
                        {
                            _mediaPlayer.MediaPath = _filePath;
                            OnPropertyChanged("Duration");
                        }

                        // Played is raised before IsPlaying becomes true, so handlers still see
                        // the old state.
                        _mediaPlayer.Play();

                        if (Played != null)
                        {
                            Played(this, EventArgs.Empty);
                        }

                        IsPlaying = true;
                        // The position timer starts only after playback has begun.
                        _playingTimer.Start();
                    }
                }, (o) =>
                {
                    return CanPlay;
                }));
            }
        }

        private DelegateCommand _pauseCommand;  

        /// <summary>
        /// Gets the pause command.
        /// </summary>
        public ICommand PauseCommand
        {
            get
            {
                return _pauseCommand ?? (_pauseCommand = new DelegateCommand((o) =>
                {
                    // The pause command is enabled only while playing. IsPaused is set before
                    // IsPlaying is cleared, so IsPlayingOrPaused never reads false in between.
                    _mediaPlayer.Pause();
                    IsPaused = true;
                    IsPlaying = false;
                }, (o) =>
                {
                    return IsPlaying;
                }));
            }
        }

        private DelegateCommand _stopCommand; 

        /// <summary>
        /// Gets the stop command.
        /// </summary>
        public ICommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new DelegateCommand((o) =>
                {
                    // Stop ends playback and recording alike and clears all three state flags.
                    _mediaPlayer.Stop();
                    IsPaused = false;
                    IsPlaying = false;
                    IsRecording = false;
                }, (o) =>
                {
                    return CanStop;
                }));
            }
        }

        public int InputLevelMax
        { 
            get
            {
                return _mediaPlayer.InputLevelMax;
            }
        }

        public int InputLevelMin
        {
            get
            {
                return _mediaPlayer.InputLevelMin;
            }
        }

        public int InputLevel
        {
            get
            {
                return _mediaPlayer.InputLevel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can stop.
        /// </summary>
        public bool CanStop
        {
            get
            {
                // Stopping is allowed while playing or recording, but not while paused.
                return IsPlaying || IsRecording;
            }
        }
    }
}
