/*
 * View model for a dialog that adds a new audio file entry to a category or edits an existing one.
 * The two-argument constructor builds the open-file filter string once. The three-argument
 * constructor also copies the path and display name from an existing AudioFile and keeps that
 * object, so OK updates it instead of creating a new one. SelectAudioFileCommand fills
 * AudioFilePath, and DisplayName when that is empty. OKCommand validates the input, rejects
 * duplicate display names and checks that the media player can play the file; it then adds or
 * updates through the manager and raises CloseCommandExecuted. CancelCommand only raises the close
 * event.
 */
namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using Microsoft.Win32;
    using Zenrovio.Shared.Framework.MVVM;
    using Framework.Components;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.Application.GlobalViews.AudioFiles;
    using ProFitStringEnums;

    /// <summary>
    /// ViewModel for the AudioFilesAddEdit control
    /// </summary>
    public class AudioFilesAddEditAudioFileViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Validation enum
        /// </summary>
        private enum AudioFilesValidationResult
        {
            /// <summary>
            /// ValidateUserInput returns the first failure it finds, checking in this order: path
            /// empty, extension, file existence, then display name. DisplayFileNameIsMissing
            /// therefore only shows up once the path has passed every check.
            /// </summary>
            NoErrors = 0,
            AudioFileNameIsMissing,
            DisplayFileNameIsMissing,
            AudioFileNotFound,
            WrongAudioFileExtension
        }

        /// <summary>
        /// SupportedAudioFilesEnum
        /// </summary>
        private enum SupportedAudioFilesEnum
        {
            /// <summary>
            /// Starting at 1 makes the values 1, 2, 3 line up with the 1-based
            /// OpenFileDialog.FilterIndex. The same numbers order the SortedList in
            /// FillFilesSupportInfo, so each value also matches the position of its filter pair.
            /// </summary>
            ALL = 1,
            WAV,
            MP3
        }

        /// <summary>
        /// ValidateUserInput compares against these without regard to case. The switch in
        /// SetAudioFilesExension matches them exactly, so ".WAV" falls to the ALL case there.
        /// </summary>
        public const string WAV_EXTENSION = ".wav";
        public const string MP3_EXTENSION = ".mp3";
        /// <summary>
        /// Each filter is a "description|pattern" pair in the OpenFileDialog format. ALL_FILTER
        /// also gets a localized description put in front of it in FillFilesSupportInfo.
        /// </summary>
        public static readonly string WAV_FILTER = "(*.wav)|*.wav";
        public static readonly string MP3_FILTER = "(*.mp3)|*.mp3";
        public static readonly string ALL_FILTER = "(*.wav;*.mp3)|*.wav;*.mp3";

        #region -- fields --

        /// <summary>
        /// _audioFilesManagementManager
        /// </summary>
        private readonly AudioFilesManagementManager _audioFilesManagementManager;

        /// <summary>
        /// _audioFile
        /// </summary>
        private AudioFile _audioFile;

        /// <summary>
        /// _category
        /// </summary>
        private readonly Category _category;

        /// <summary>
        /// _okCommand
        /// </summary>
        private ICommand _okCommand;

        /// <summary>
        /// _cancelCommand
        /// </summary>
        private ICommand _cancelCommand;

        /// <summary>
        /// _selectAudioFileCommand
        /// </summary>
        private ICommand _selectAudioFileCommand;

        #endregion
        
        /// <summary>
        /// The Dialog's CloseCommand occurred
        /// </summary>
        public EventHandler CloseCommandExecuted;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:AudioFilesAddEditAudioFileViewModel"/> class.
        /// </summary>
        /// <param name="audioFilesManagementManager">The audio files management manager.</param>
        /// <param name="category">The category.</param>
        /// <param name="audioFile">The audio file.</param>
        public AudioFilesAddEditAudioFileViewModel(AudioFilesManagementManager audioFilesManagementManager, Category category, AudioFile audioFile) : this(audioFilesManagementManager, category)
        {
            // Keeping this reference makes OK update this same object, and it is left out of the
            // duplicate-name check. The constructor reads audioFile's properties directly, so a
            // null argument throws here.
            this._audioFile = audioFile;
            this.AudioFilePath = audioFile.AudioFilePath;
            this.DisplayName = audioFile.DisplayName;
        }

        /// <summary>
        /// Both text fields start empty rather than null, so the validation checks treat them as
        /// missing until the user types or picks a file.
        /// </summary>
        private string _audioFilePath = string.Empty;
        private string _displayName = string.Empty;
        private string _audioFilesFilter = string.Empty;
        /// <summary>
        /// ALL has index 1, so the first browse opens on the combined WAV and MP3 filter.
        /// </summary>
        private SupportedAudioFilesEnum _audioFilesFilterType = SupportedAudioFilesEnum.ALL;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:AudioFilesAddEditAudioFileViewModel"/> class.
        /// </summary>
        /// <param name="audioFilesManagementManager">The audio files management manager.</param>
        /// <param name="category">The category.</param>
        public AudioFilesAddEditAudioFileViewModel(AudioFilesManagementManager audioFilesManagementManager, Category category)
        {
            this._audioFilesManagementManager = audioFilesManagementManager;
            this._category = category;

            // Runs only from this constructor. FillFilesSupportInfo appends to _audioFilesFilter,
            // so it depends on that field still being empty.
            FillFilesSupportInfo();
        }
        #region Commands

        /// <summary>
        /// Gets the ok command. This is called when the user has inputted a name and is ready to 
        /// create an AudioFIle
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance. It has no CanExecute, so the button stays enabled and all checks
                // run inside the action.
                return this._okCommand ?? (this._okCommand = new DelegateCommand((o) =>
                    {
                        AudioFilesValidationResult isValidOnSave = this.ValidateUserInput();
                        if (isValidOnSave == AudioFilesValidationResult.NoErrors)
                        {
                            // Names are compared with ==, which is exact and case-sensitive. The
                            // entry being edited is skipped by reference, so saving it under its
                            // own name is allowed; for a new file _audioFile is null, so every
                            // entry is compared. For example, an existing "Beep" blocks "Beep" but
                            // not "beep".
                            if (this._audioFilesManagementManager.AllAudioFiles.Any(f => f != this._audioFile && f.DisplayName == this.DisplayName))
                            {
                                this.DisplayDuplicateAudioFileMessageBox(this.DisplayName);
                                return;
                            }
                            else
                            {
                                // Records the filter type from the chosen extension so a later
                                // browse reopens on the matching filter. For example, "C:\a\b.mp3"
                                // gives MP3, which is FilterIndex 3.
                                SetAudioFilesExension(Path.GetExtension(AudioFilePath));
                                // Set Busy cursor until the file operations finishes
                                try
                                {
                                    // The finally block restores the cursor even if the
                                    // playability check, add or update throws.
                                    ProFitController.Instance.View.SetCursor(Zenrovio.Shared.Controls.WPF.CursorType.WaitCursor);
                                    // A file with a valid extension that the media player cannot
                                    // play is logged and reported. The dialog then stays open so
                                    // the user can pick another file.
                                    if (ProFit.Application.Main.MediaPlayer.MediaPlayerManager.Instance.MediaViewModel.MediaPlayer.IsPlayableFile(this.AudioFilePath))
                                    {
                                        if (this._audioFile == null)
                                        {
                                            // A new entry gets a fresh GUID as its ID, Type
                                            // "Custom", volume 0, IsCopy false and no string key,
                                            // and is added to the category passed to the
                                            // constructor.
                                            this._audioFile = new AudioFile()
                                            {
                                                AudioFilePath = this.AudioFilePath,
                                                DefaultVolume = 0,
                                                DisplayName = this.DisplayName,
                                                ID = Guid.NewGuid().ToString(),
                                                IsCopy = false,
                                                StringKey = null,
                                                Type = "Custom"
                                            };

                                            this._audioFilesManagementManager.AddAudioFile(this._category, this._audioFile);
                                        }
                                        else
                                        {
                                            // An edit changes the existing object in place before
                                            // handing it to UpdateAudioFile.
                                            this._audioFile.DisplayName = this.DisplayName;
                                            this._audioFile.AudioFilePath = this.AudioFilePath;
                                            this._audioFilesManagementManager.UpdateAudioFile(this._audioFile);
                                        }
                                        // The close event is raised only on a successful add or
                                        // update; every failure path returns with the dialog still
                                        // open.
                                        this.FireCloseCommandExecuted();
                                    }
                                    else
                                    {
                                        BasicLogManager.GetLogger(this.GetType()).Error("Eating exception during SetCurrentMedia, probably due to a corrupt media file.");

                                        SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.IDS_PRO_ERROR),
                                            UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_ERROR_INVALID_AUDIO_FILE),
                                            Shared.Framework.MVVM.MessageBoxButtons.OK,
                                            CustomMessageBoxIcon.Information);
                                    }
                                }
                                finally
                                {
                                    ProFitController.Instance.View.RestoreCursor(Zenrovio.Shared.Controls.WPF.CursorType.WaitCursor);
                                }
                            }
                        }
                        else if (isValidOnSave == AudioFilesValidationResult.AudioFileNameIsMissing)
                        {
                            // Each remaining validation result maps to its own localized warning,
                            // and the entered values are kept so the user can correct them.
                            this.ShowErrorDialog(UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_ERROR_EMPTY_FILE_PATH));
                        }
                        else if (isValidOnSave == AudioFilesValidationResult.WrongAudioFileExtension)
                        {
                            this.ShowErrorDialog(UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_ERROR_WRONG_FILE_EXTENSION));
                        }
                        else if (isValidOnSave == AudioFilesValidationResult.AudioFileNotFound)
                        {
                            this.ShowErrorDialog(UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_ERROR_FILE_NOT_FOUND));
                        }
                        else if (isValidOnSave == AudioFilesValidationResult.DisplayFileNameIsMissing)
                        {
                            this.ShowErrorDialog(UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_ERROR_EMPTY_STRING_KEY));
                        }
                    }));
            }
        }

        /// <summary>
        /// Occurs when the Cancel button is clicked.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return this._cancelCommand ?? (this._cancelCommand = new DelegateCommand((o) =>
                    {
                        // Nothing is saved, and an edited AudioFile is left unchanged because the
                        // typed values live only in this view model's fields.
                        this.FireCloseCommandExecuted();
                    }));
            }
        }

        /// <summary>
        /// Gets the Select Audio File command. This lets the user pick an audio file and fills in
        /// the file path and, when still empty, the display name.
        /// </summary>
        public ICommand SelectAudioFileCommand
        {
            get
            {
                return this._selectAudioFileCommand ?? (this._selectAudioFileCommand = new DelegateCommand(this.ExecuteSelectAudioFile));
            }
        }

        /// <summary>
        /// Executes the select audio file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteSelectAudioFile(object parameter)
        {
            // The filter list and the preselected filter come from this instance's state, which
            // FillFilesSupportInfo and SetAudioFilesExension prepare.
            OpenFileDialog openFileDialog = new OpenFileDialog { Multiselect = false };
            openFileDialog.Filter = AudioFilesFilter;
            openFileDialog.FilterIndex = AudioFilesFilterType;
            // With a path already set, the dialog opens in that file's folder; otherwise it uses
            // its default folder.
            if (!string.IsNullOrEmpty(AudioFilePath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(AudioFilePath);
            }
            // ShowDialog returns bool?, so only an explicit true is treated as a selection; cancel
            // or close leaves both properties unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                this.AudioFilePath = openFileDialog.FileName;

                // A name the user has typed is kept. Only an empty name is filled, so
                // "C:\Sounds\alarm.wav" gives "alarm". A name of only spaces counts as filled
                // here, but ValidateUserInput still rejects it.
                if (string.IsNullOrEmpty(this.DisplayName))
                {
                    this.DisplayName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                }
            }
        }

        #endregion // end regio -- Commands --

        /// <summary>
        /// Fires the close command executed.
        /// </summary>
        private void FireCloseCommandExecuted()
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot lead to invoking null.
            var result = this.CloseCommandExecuted;
            if (result != null)
            {
                result(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the audio file path.
        /// </summary>
        /// <value>
        /// The audio file path.
        /// </value>
        public string AudioFilePath
        {
            get
            {
                return this._audioFilePath;
            }
            set
            {
                // The literal property name passed to SetProperty must be kept in step with the
                // property if it is renamed.
                this.SetProperty(ref this._audioFilePath, value, "AudioFilePath");
            }
        }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this.SetProperty(ref this._displayName, value, "DisplayName");
            }
        }

        /// <summary>
        /// Displays the duplicate audio file message box.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        private void DisplayDuplicateAudioFileMessageBox(string displayName)
        {
            // The localized template gets the duplicate name inserted, formatted with the current
            // culture because the text is shown to the user.
            SimpleCustomWpfMessageBox.Show(string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.IDS_PRO_MEDIA_PLAYGROUND_ADD_AUDIO_MESSAGE_BOX),
                displayName),
               UITranslator.GetString(ProFitStringKeys.IDS_PRO_MEDIA_PLAYGROUND_ADD_AUDIO_MESSAGE_BOX_TITLE),
               Shared.Framework.MVVM.MessageBoxButtons.OK,
               CustomMessageBoxIcon.Information);
        }

        /// <summary>
        /// Validate user input.
        /// </summary>
        /// <returns></returns>
        private AudioFilesValidationResult ValidateUserInput()
        {
            // The empty-path check comes first because the extension and existence checks below
            // both need a path.
            if (string.IsNullOrEmpty(AudioFilePath))
            {
                return AudioFilesValidationResult.AudioFileNameIsMissing;
            }
            else
            {
                // Path.GetExtension includes the dot, and the comparison ignores case, so ".WAV"
                // and ".Mp3" pass. A path with no extension gives an empty string and fails both
                // comparisons.
                bool isWAV = string.Compare(Path.GetExtension(AudioFilePath), WAV_EXTENSION, true, CultureInfo.InvariantCulture) == 0;
                bool isMP3 = string.Compare(Path.GetExtension(AudioFilePath), MP3_EXTENSION, true, CultureInfo.InvariantCulture) == 0;

                if (!isWAV && !isMP3)
                {
                    return AudioFilesValidationResult.WrongAudioFileExtension;
                }
                // Checked after the extension, so a missing file with a wrong extension is
                // reported as a wrong extension.
                if (!File.Exists(AudioFilePath))
                {
                    return AudioFilesValidationResult.AudioFileNotFound;
                }
            }
            // Unlike the path check, this one rejects whitespace-only text, so a display name of "
            // " is reported as missing.
            if (String.IsNullOrWhiteSpace(DisplayName))
            {
                return AudioFilesValidationResult.DisplayFileNameIsMissing;
            }

            return AudioFilesValidationResult.NoErrors;
        }

        /// <summary>
        /// Shows the error dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowErrorDialog(string message)
        {
            SimpleCustomWpfMessageBox.Show(message,
            UITranslator.GetString(ProFitStringKeys.IDS_PRO_WARNING),
            Shared.Framework.MVVM.MessageBoxButtons.OK,
            CustomMessageBoxIcon.Warning);
        }

        /// <summary>
        /// Sets the audio files extension. This sets the user visible files filter based on the extension
        /// of the chosen file.
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        private void SetAudioFilesExension(string fileExtension)
        {
            // The switch compares exactly, so "song.MP3" passes validation but falls to ALL here.
            switch (fileExtension)
            {                
                case MP3_EXTENSION:
                    this._audioFilesFilterType = SupportedAudioFilesEnum.MP3;
                    break;
                case WAV_EXTENSION:
                    this._audioFilesFilterType = SupportedAudioFilesEnum.WAV;
                    break;
                default:
                    this._audioFilesFilterType = SupportedAudioFilesEnum.ALL;
                    break;
            }
        }

        /// <summary>
        /// Fills the files support information.
        /// </summary>
        private void FillFilesSupportInfo()
        {
            // A SortedList keyed by the enum orders its values by their numbers, so they come out
            // as ALL, WAV, MP3. The "{1} {0}" format puts the translated description in front of
            // the combined filter.
            SortedList filesSupported = new SortedList
            {
                {
                   SupportedAudioFilesEnum.ALL,
                   String.Format (CultureInfo.CurrentCulture, "{1} {0}", ALL_FILTER, UITranslator.GetString(ProFitStringKeys.IDS_PRO_MEDIA_PLAYGROUND_ADD_ALL_SUPPORTED_FILES))
                },        
                { 
                  SupportedAudioFilesEnum.WAV,
                  WAV_FILTER 
                },
                {
                    SupportedAudioFilesEnum.MP3,
                    MP3_FILTER
                }
            };

            // The list always holds three entries, so this condition is always true.
            if (filesSupported.Values.Count > 0)
            {
                IEnumerator allGroups = filesSupported.Values.GetEnumerator();
                while (allGroups.MoveNext())
                {
                    // An empty string marks the first pass. Every later value is joined with "|",
                    // giving "<text> (*.wav;*.mp3)|*.wav;*.mp3|(*.wav)|*.wav|(*.mp3)|*.mp3", which
                    // is three description and pattern pairs.
                    if (this._audioFilesFilter != string.Empty)
                    {
                        this._audioFilesFilter = string.Format(CultureInfo.InvariantCulture, "{0}|{1}", this._audioFilesFilter, allGroups.Current.ToString());
                    }
                    else
                    {
                        this._audioFilesFilter = allGroups.Current.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the audio files filter.
        /// </summary>
        /// <value>
        /// The audio files filter.
        /// </value>
        private string AudioFilesFilter
        {
            get
            {
                // Read only by ExecuteSelectAudioFile, as the OpenFileDialog.Filter value.
                return this._audioFilesFilter;
            }
        }

        /// <summary>
        /// Gets or sets the type of the audio files filter.
        /// </summary>
        /// <value>
        /// The type of the audio files filter.
        /// </value>
        public int AudioFilesFilterType
        {
            get
            {
                // Returns the enum's number, which ExecuteSelectAudioFile uses directly as the
                // 1-based FilterIndex.
                return (int)this._audioFilesFilterType;
            }
            set
            {
                // controls the index of the combo box
                try
                {
                    string temp = Enum.GetName(typeof(SupportedAudioFilesEnum), value);
                    this._audioFilesFilterType = (SupportedAudioFilesEnum)(value);
                }
                catch
                {
                    // If the name lookup or the cast throws, the filter type goes back to ALL,
                    // index 1.
                    this._audioFilesFilterType = SupportedAudioFilesEnum.ALL;
                }
            }
        }
    }
}
