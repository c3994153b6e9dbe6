/*
 * Joins a media player, the media selector and a waveform view model: choosing a file in the
 * selector loads it into the player, and each finished recording from the player is added to the
 * selector as a new, selected entry. The parameterless constructor leaves all three parts null and
 * wires nothing.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using ProFit.Application.GlobalViews.AudioFiles;

using Zenrovio.Shared.Framework.MVVM;

using ProFit.Framework.Components;

using ProFitStringEnums;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public class MediaViewModel : PropertyChangedViewModel
    {
        private bool _isExpanded;
        private ICommand _launchAudioFileManagementPreferencesCommand;
        private bool _isShowing;
        #region Construction
        public MediaViewModel()
        {
        }

        public MediaViewModel(MediaPlayerViewModel mediaPlayer, MediaSelectorViewModel mediaSelector, WaveFormViewModel waveForm)
        {
            MediaPlayer = mediaPlayer;
            MediaSelector = mediaSelector;
            WaveForm = waveForm;

            MediaSelector.PropertyChanged += OnMediaSelectorPropertyChanged;
            MediaPlayer.RecordingCompleted += OnRecordingCompleted;
        }

        /// <summary>
        /// The display name comes from the translated recording-name format filled with the
        /// recording index in the current culture; the new file gets DefaultVolume 0, so selecting
        /// it never changes the player volume.
        /// </summary>
        private void OnRecordingCompleted(object sender, MediaPlayerViewModel.RecordingCompletedEventArgs e)
        {
            var displayName = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.RecordingName), e.RecordingIndex.ToString(CultureInfo.CurrentCulture));

            MediaSelector.AddRecording(
                new AudioFile
                {
                    ID = Guid.NewGuid().ToString(),
                    Type = "Recording",
                    DisplayName = displayName,
                    AudioFilePath = e.Path,
                    DefaultVolume = 0,
                },
                selectAudioFile: true);
        }

        /// <summary>
        /// Reacts only to SelectedAudioFile changes. The path is passed on even when null, clearing
        /// the player's file; the volume is applied only when nonzero and inside the player's
        /// VolumeMin to VolumeMax range, otherwise the player keeps its current volume.
        /// </summary>
        private void OnMediaSelectorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MediaSelector.SelectedAudioFile))
            {
                this.MediaPlayer.FilePath = MediaSelector?.SelectedAudioFile?.AudioFilePath;
                var volume = MediaSelector?.SelectedAudioFile?.DefaultVolume ?? 0;
                if (volume != 0 && volume >= this.MediaPlayer.VolumeMin && volume <= this.MediaPlayer.VolumeMax)
                {
                    this.MediaPlayer.Volume = volume;
                }
            }
        }

        #endregion

        #region Properties

        public event EventHandler LaunchAudioFileManagementPreferences;
        
        public MediaPlayerViewModel MediaPlayer { get; }
        public MediaSelectorViewModel MediaSelector { get; }
        public WaveFormViewModel WaveForm { get; }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                SetProperty(ref _isExpanded, value);
            }
        }

        #region LaunchAudioFileManagementPreferencesCommand
        /// <summary>
        /// Created once on first read; executing it only raises
        /// LaunchAudioFileManagementPreferences, so a subscriber does the actual work.
        /// </summary>
        public ICommand LaunchAudioFileManagementPreferencesCommand
        {
            get
            {
                return _launchAudioFileManagementPreferencesCommand ??
                       (_launchAudioFileManagementPreferencesCommand = new DelegateCommand(o =>
                       {
                           this.LaunchAudioFileManagementPreferences?.Invoke(this, EventArgs.Empty);
                       }));
            }
        }
        #endregion
        public bool IsShowing
        {
            get
            {
                return _isShowing;
            }
            set
            {
                SetProperty(ref _isShowing, value);
            }
        }
        #endregion
    }
}
