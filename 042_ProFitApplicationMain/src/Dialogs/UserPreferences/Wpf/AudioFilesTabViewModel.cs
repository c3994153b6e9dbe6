#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using ProFit.Application.GlobalViews.AudioFiles;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using DelegateCommand = Zenrovio.Shared.Framework.MVVM.DelegateCommand;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;

#endregion

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{

    /// <summary>
    /// Audio File Tab View Model
    /// </summary>
    public class AudioFilesTabViewModel : TabViewModelBase
    {

        #region fields

        /// <summary>
        /// line to the audio manager
        /// </summary>
        private readonly AudioFilesManagementManager _audioFilesManagementManager;

        /// <summary>
        /// enumerable list of selected audio files
        /// </summary>
        private IEnumerable<AudioFile> _selectedAudioFiles;

        /// <summary>
        /// list of categories
        /// put 'All Files' first in the list
        /// </summary>
        public List<Category> _categories;

        #endregion

        #region Commands

        /// <summary>
        /// Gets AddCategoryCommand
        /// </summary>
        public ICommand AddCategoryCommand { get; private set; }

        /// <summary>
        /// Gets EditCategoryCommand
        /// </summary>
        public ICommand EditCategoryCommand { get; private set; }

        /// <summary>
        /// Gets DeleteCategoryCommand
        /// </summary>
        public ICommand DeleteCategoryCommand { get; private set; }

        /// <summary>
        /// Gets AddAudioFileCommand
        /// </summary>
        public ICommand AddAudioFileCommand { get; private set; }

        /// <summary>
        /// Gets EditAudioFileCommand
        /// </summary>
        public ICommand EditAudioFileCommand { get; private set; }

        /// <summary>
        /// Gets DeleteAudioFileCommand
        /// </summary>
        public ICommand DeleteAudioFileCommand { get; private set; }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the AudioFilesTabViewModel class
        /// </summary>
        /// 
        public AudioFilesTabViewModel(UserPreferencesViewModel parent)
            : base(parent)
        {
            // get the manager instance
            _audioFilesManagementManager = AudioFilesManagementManager.Instance;

            // set the selected category to all files, can't be null
            // THIS HAS TO HAPPEN BEFORE SET THE CATEGORIES!  DUMB WPF!  CONSTANTLY HANGS!
            _audioFilesManagementManager.SelectedCategory = _audioFilesManagementManager.Categories[0];

            // set the category list
            Categories = AudioFilesManagementManager.Instance.Categories;

            // The category commands are always enabled here; the Can* properties below are the
            // only place that expresses any enabling rule.
            AddCategoryCommand = new DelegateCommand(ExecuteAddCategory);
            EditCategoryCommand = new DelegateCommand(ExecuteEditCategory);
            DeleteCategoryCommand = new DelegateCommand(ExecuteDeleteCategory);

            AddAudioFileCommand = new DelegateCommand(ExecuteAddAudioFile);
            EditAudioFileCommand = new DelegateCommand(ExecuteEditAudioFile);
            DeleteAudioFileCommand = new DelegateCommand(ExecuteDeleteAudioFile);
        }

        /// <summary>
        /// Initialize
        /// </summary> 
        public void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Restore the values to the defaults
        /// </summary>
        public override void RestoreToDefaults()
        {
            Initialize();
        }

        /// <summary>
        /// Apply the changes
        /// </summary>
        /// <returns>true if successful</returns>
        public override bool ApplyChanges()
        {
            // Returning true with no other work means Apply never fails for this tab, because
            // changes reach the manager as they are made.
            return true; //Audio files are always applied (on the fly)
        }

        /// <summary>
        /// when we switch categories the audio files changes so refresh the view
        /// </summary>
        internal void RefreshAudioFiles()
        {
            // A null property name raises PropertyChanged for every property, so AudioFiles and
            // the Can* flags are all read again.
            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// set the internal selected audio files list
        /// </summary>
        internal void SetSelectedAudioFiles(IList audioFiles)
        {
            // Cast is deferred, so _selectedAudioFiles keeps reading the live list and reflects
            // later changes to it.
            _selectedAudioFiles = audioFiles.Cast<AudioFile>();

            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// update the categories list
        /// </summary>
        internal void UpdateCategories()
        {
            // save the currently selected category
            // we need to make sure its still selectedg as as we add/update/remove categories
            var cat = _audioFilesManagementManager.SelectedCategory;

            // generate new list
            List<Category> copyCats = new List<Category>();
            // A new list instance is needed because SetProperty would see the same reference as
            // unchanged and raise no notification to the ListView.
            foreach (Category category in _audioFilesManagementManager.Categories)
            {
                // Items are copied one by one, so the list holds the same Category objects and the
                // selected category still matches by reference.
                copyCats.Add(category);
            }

            // set the vm category to force an update (notify changed to the listview)
            Categories = copyCats;

            // RESTORE THE SELECTED CATEGORY!!!!
            _audioFilesManagementManager.SelectedCategory = cat;
        }

        #region overrides

        /// <summary>
        /// Gets the DisplayName
        /// This is the name shown on the tab label.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_UserPreferenceTab);
            }
        }

        /// <summary>
        /// Gets the representative enum for this tab.
        /// </summary>
        public override UserPreferenceTab UserPreferenceType
        {
            get { return UserPreferenceTab.AudioFileManagement; }
        }

        #endregion

        #region public properties


        /// <summary>
        /// Get the categories
        /// </summary>
        public List<Category> Categories
        {
            get { return _categories; }
            set
            {
                SetProperty(ref _categories, value, () => Categories);
            }
        }

        /// <summary>
        /// Get the Audio File Manager
        /// </summary>
        public AudioFilesManagementManager AudioFilesManagementManager
        {
            get { return AudioFilesManagementManager.Instance; }
        }

        /// <summary>
        /// Gets a value indicating whether we can edit an audio file selection
        /// </summary>
        public bool CanEditAudioFileSelection
        {
            // Editing is allowed only when exactly one file is selected and that file is a custom
            // file.
            get { return _selectedAudioFiles != null && _selectedAudioFiles.Count() == 1 && _selectedAudioFiles.First().IsCustomAudioFile; }
        }

        /// <summary>
        /// Gets a value indicating whether we can delete an audio file selection
        /// </summary>
        public bool CanDeleteAudioFileSelection
        {
            get
            {
                // Deleting is allowed when at least one file is selected and either every selected
                // file is custom or a copy, or the selected category has an empty or null
                // StringKey.
                return _selectedAudioFiles != null && _selectedAudioFiles.Any()
                    && (!_selectedAudioFiles.Any(a => !a.IsCustomAudioFile && !a.IsCopy)
                    || string.IsNullOrEmpty(AudioFilesManagementManager.Instance.SelectedCategory.StringKey));
            }
        }

        #endregion

        #region private methods

        #region category commands

        /// <summary>
        /// Add Audio File category dialog box
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void ExecuteAddCategory(object parameter)
        {
            AudioFilesAddEditCategoryView view = new AudioFilesAddEditCategoryView();

            // This constructor gets no category, unlike the edit dialog, so the dialog starts with
            // no existing category.
            var viewModel = new AudioFilesAddEditCategoryViewModel(AudioFilesManagementManager.Instance);

            WPFDialog dialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_WindowTitle),
                Content = view,
                DataContext = viewModel,
                DataTrackingKey = "Audio Files Add Category Dialog",
                ShowSystemMenu = false,
            };

            // The dialog closes itself when its view model's close command runs.
            viewModel.CloseCommandExecuted += (s, e) =>
                {
                    dialog.Close();
                };

            // ShowDialog blocks until the dialog closes, so the refresh below sees whatever the
            // dialog changed.
            dialog.ShowDialog();

            // update the categories list with the new values
            UpdateCategories();

            // repopulate audio files
            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// Edit Audio File category dialog box
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void ExecuteEditCategory(object parameter)
        {
            AudioFilesAddEditCategoryView view = new AudioFilesAddEditCategoryView();

            var viewModel = new AudioFilesAddEditCategoryViewModel(_audioFilesManagementManager, _audioFilesManagementManager.SelectedCategory);

            WPFDialog dialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_WindowTitle),
                Content = view,
                DataContext = viewModel,
                DataTrackingKey = "Audio Files Edit Category Dialog",
                ShowSystemMenu = false,
            };

            viewModel.CloseCommandExecuted += (s, e) =>
                {
                    dialog.Close();
                };

            dialog.ShowDialog();

            // update the categories list with the new values
            UpdateCategories();

            // repopulate audio files
            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// Deletes an Audio File category
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void ExecuteDeleteCategory(object parameter)
        {
            // The category list is refreshed after the prompt even when the user answers No.
            string result = SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_DeleteCategoryQuestion), string.Empty, MessageBoxButtons.YesNo, CustomMessageBoxIcon.Information, string.Empty);

            if (CustomMessageBoxResult.Yes == result)
            {
                _audioFilesManagementManager.RemoveCategory(_audioFilesManagementManager.SelectedCategory);
            }

            // update the categories list with the new values
            UpdateCategories();

            // repopulate audio files
            OnPropertyChanged((string)null);
        }

        #endregion

        #region audio file commands

        /// <summary>
        /// Add Audio File dialog box
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void ExecuteAddAudioFile(object parameter)
        {
            AudioFilesAddEditAudioFileView view = new AudioFilesAddEditAudioFileView();

            var viewModel = new AudioFilesAddEditAudioFileViewModel(AudioFilesManagementManager.Instance, AudioFilesManagementManager.Instance.SelectedCategory);

            WPFDialog dialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_AddAudioFileTitle),
                Content = view,
                DataContext = viewModel,
                DataTrackingKey = "Audio Files Add Audio File",
                ShowSystemMenu = false,
            };

            viewModel.CloseCommandExecuted += (s, e) =>
                {
                    dialog.Close();
                };

            dialog.ShowDialog();

            // repopulate audio files
            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// Edit Audio File dialog box
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void ExecuteEditAudioFile(object parameter)
        {
            // Editing works on the first file in the manager's selection, and the method does
            // nothing when nothing is selected.
            AudioFile file = AudioFilesManagementManager.Instance.SelectedAudioFiles.FirstOrDefault();
            if (file != null)
            {
                AudioFilesAddEditAudioFileView view = new AudioFilesAddEditAudioFileView();
                var viewModel = new AudioFilesAddEditAudioFileViewModel(AudioFilesManagementManager.Instance, AudioFilesManagementManager.Instance.SelectedCategory, file);

                WPFDialog dialog = new WPFDialog
                {
                    Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_EditAudioFileTitle),
                    Content = view,
                    DataContext = viewModel,
                    DataTrackingKey = "Audio Files Edit Audio File",
                    ShowSystemMenu = false,
                };

                viewModel.CloseCommandExecuted += (s, e) =>
                {
                    dialog.Close();
                };

                dialog.ShowDialog();

                // This notification is also covered by the null-name notification that follows it.
                OnPropertyChanged("AudioFiles");
                // repopulate audio files
                OnPropertyChanged((string)null);

            }
        }

        /// <summary>
        /// Deletes an Audio File
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void ExecuteDeleteAudioFile(object parameter)
        {
            string result = SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudioFiles_DeleteFilesQuestion), string.Empty, MessageBoxButtons.YesNo, CustomMessageBoxIcon.Information, string.Empty);

            if (CustomMessageBoxResult.Yes == result)
            {
                _audioFilesManagementManager.RemoveAudioFiles(_audioFilesManagementManager.SelectedCategory, _audioFilesManagementManager.SelectedAudioFiles);
                // The manager's selection is cleared after the delete so it no longer points to
                // removed files.
                AudioFilesManagementManager.Instance.SelectedAudioFiles = new List<AudioFile>();
            }

            // This notification is also covered by the null-name notification that follows it.
            OnPropertyChanged("AudioFiles");

            // repopulate audio files
            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// Gets AudioFiles for this specific fitting.
        /// </summary>
        public List<AudioFile> AudioFiles
        {
            get
            {
                // A new list is built on every read, so each notification gives the ListView a
                // fresh list; with no selected category the list is empty.
                var files = new List<AudioFile>();

                if (AudioFilesManagementManager.SelectedCategory != null)
                {
                    foreach (var file in AudioFilesManagementManager.SelectedCategory.AudioFiles)
                    {
                        files.Add(file);
                    }
                }
                return files;
            }
        }

        #endregion

        #endregion
    }
}
