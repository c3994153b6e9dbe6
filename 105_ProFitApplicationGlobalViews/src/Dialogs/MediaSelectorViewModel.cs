/*
 * Keeps the list of audio categories and the current category and file selection for a media
 * picker, plus a recordings category that is created on demand. AddRecording creates that category
 * when needed, inserts it into the list by display name and adds each file to it and to the
 * category whose ID is "List All". RemoveRecordings undoes this, moves the selection away, then
 * deletes the files from disk on a background task with retries. The lists are plain List<T>, so
 * each structural change is followed by a refresh of the WPF default collection view so bound
 * controls see it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Zenrovio.Shared.Framework.MVVM;

using ProFit.Framework.Components;

using ProFitStringEnums;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public class MediaSelectorViewModel : PropertyChangedViewModel
    {
        #region Member Variables    

        /// <summary>
        /// Category whose ID is "List All", or null when the supplied list has none; recordings are
        /// mirrored into its AudioFiles.
        /// </summary>
        private AudioFiles.Category _listAllCategory;
        private AudioFiles.Category _recordingCategory;
        private List<AudioFiles.Category> _categoryList;
        private AudioFiles.Category _selectedCategory;
        private AudioFiles.AudioFile _selectedAudioFile;

        #endregion //Member Variables

        #region Constructors
        /// <summary>
        /// The list must not be null, since it is searched right after assignment; the first
        /// selection is written to the field, so no file is auto-selected and no change is raised.
        /// </summary>
        public MediaSelectorViewModel(List<AudioFiles.Category> categoryList)
        {
            CategoryList = categoryList;
            _listAllCategory = _categoryList.FirstOrDefault((f) => f.ID == "List All");
            _selectedCategory = _listAllCategory;
        }

        private AudioFiles.Category GetRecordingCategory()
        {
            if (_recordingCategory == null)
            {
                _recordingCategory = new AudioFiles.Category()
                {
                    ID = Guid.NewGuid().ToString(),
                    StringKey = ProFitStringKeys.Recordings.ToString(),
                    Type = "Recordings",
                    AudioFiles = new List<AudioFiles.AudioFile>(),
            };

                bool inserted = false;
                // Inserts before the first entry whose DisplayName sorts at or after the new one,
                // keeping an alphabetical list ordered; e.g. with Alarms, Music, Speech and a name
                // of Recordings, Speech is the first to sort after it, so it lands at index 2. If
                // none does, it is appended.
                for (int index = 0; index < CategoryList.Count; index++)
                {
                    if (String.Compare(CategoryList[index].DisplayName, _recordingCategory.DisplayName) >= 0)
                    {
                        inserted  = true;
                        CategoryList.Insert(index, _recordingCategory);
                        break;
                    }
                }

                if (!inserted)
                {
                    CategoryList.Add(_recordingCategory);
                }
                // List<T> raises no collection-change events, so the view is refreshed by hand.
                CollectionViewSource.GetDefaultView(CategoryList).Refresh();
            }

            return _recordingCategory;
        }

        #endregion Constructors

        #region Properties

        public List<AudioFiles.Category> CategoryList
        {
            get
            {
                return _categoryList;
            }
            set
            {
                SetProperty(ref _categoryList, value);
            }
        }

        /// <summary>
        /// Writes the category field directly instead of going through SelectedCategory, whose
        /// setter would replace the given file with the category's first file.
        /// </summary>
        public void SelectAudioFile(AudioFiles.Category category, AudioFiles.AudioFile audioFile)
        {
            SetProperty(ref _selectedCategory, category, nameof(SelectedCategory));
            SelectedAudioFile = audioFile;
        }

        public AudioFiles.Category SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                // The first file is picked only when the value really changes to a non-null
                // category; an empty category leaves SelectedAudioFile null.
                if (SetProperty(ref _selectedCategory, value) && value != null)
                {
                    SelectedAudioFile = value.AudioFiles.FirstOrDefault();
                }
            }
        }

        public AudioFiles.AudioFile SelectedAudioFile
        {
            get
            {
                return _selectedAudioFile;
            }
            set
            {
                SetProperty(ref _selectedAudioFile, value);
            }
        }

        #endregion //Properties

        public void RemoveRecordings()
        {
            // Clear 
            var currentRecordingCategory = _recordingCategory;
            // Cleared first so the next AddRecording builds a fresh category. If it was already
            // null and nothing is selected, the comparison below still matches and a fallback
            // category is selected.
            _recordingCategory = null;

            //If we're deleting the current selection, navigate to another category
            if (SelectedCategory == currentRecordingCategory)
            {
                // Falls back to the first other category when there is no "List All"; null if
                // there is none.
                SelectedCategory = _listAllCategory ?? _categoryList.FirstOrDefault((c) => c != currentRecordingCategory);
            }

            // Remove the recordings and category
            bool currentAudioFileRemoved = false;
            // The selection moved above before List All was pruned, so its auto-picked first file
            // may be a recording; the loop flags that and a new file is chosen after removal.
            if (currentRecordingCategory != null)
            {
                foreach (var recording in currentRecordingCategory.AudioFiles)
                {
                    if(recording == SelectedAudioFile)
                    {
                        currentAudioFileRemoved = true;
                    }

                    _listAllCategory?.AudioFiles.Remove(recording);
                }
                _categoryList.Remove(currentRecordingCategory);

                if (currentAudioFileRemoved)
                {
                    // Null if the category now selected has no files.
                    SelectedAudioFile = SelectedCategory?.AudioFiles.FirstOrDefault();
                }
            }
            CollectionViewSource.GetDefaultView(_categoryList).Refresh();

            // Delete file itself on another thread, since a delete might fail if the file is locked
            Task.Run(
                () =>
                {
                    // The removed category's AudioFiles list is reused as the queue of files still
                    // to delete, with up to five passes and a one second pause after any failing
                    // pass. E.g. three files with one locked: pass one deletes two and leaves one
                    // queued. Files already gone count as deleted.
                    int retry = 5;
                    while (retry > 0 && currentRecordingCategory != null && currentRecordingCategory.AudioFiles.Count > 0)
                    {
                        List<AudioFiles.AudioFile> failedFilesToDelete = new List<AudioFiles.AudioFile>();
                        foreach (var recording in currentRecordingCategory.AudioFiles)
                        {
                            try
                            {
                                if (File.Exists(recording.AudioFilePath))
                                {
                                    File.Delete(recording.AudioFilePath);
                                }
                            }
                            catch
                            {
                                failedFilesToDelete.Add(recording);
                            }
                        }

                        // Sleep before retry
                        if (failedFilesToDelete.Count > 0)
                        {
                            Thread.Sleep(1000);

                            // These are our new failures (which might be failures from earlier attempts)
                            currentRecordingCategory.AudioFiles.Clear();
                            currentRecordingCategory.AudioFiles.AddRange(failedFilesToDelete);
                            failedFilesToDelete.Clear();
                        }
                        else
                        {
                            currentRecordingCategory.AudioFiles.Clear();
                        }

                        retry--;
                    }
                }
                );
        }

        /// <summary>
        /// With selectAudioFile, the exact new file is selected in the recordings category rather
        /// than that category's first file.
        /// </summary>
        internal void AddRecording(AudioFiles.AudioFile audioFile, bool selectAudioFile)
        {
            var recordingCategory = this.GetRecordingCategory();
            recordingCategory.AudioFiles.Add(audioFile);

            if (_listAllCategory != null)
            {
                 _listAllCategory.AudioFiles.Add(audioFile);
                CollectionViewSource.GetDefaultView(_listAllCategory.AudioFiles).Refresh();
            }
            CollectionViewSource.GetDefaultView(recordingCategory.AudioFiles).Refresh();

            if (selectAudioFile)
            {
                this.SelectAudioFile(recordingCategory, audioFile);
            }
        }

        /// <summary>
        /// Lets callers that change CategoryList contents refresh the bound view.
        /// </summary>
        public void RefreshCategoryList()
        {
            CollectionViewSource.GetDefaultView(CategoryList).Refresh();
        }
    }
}
