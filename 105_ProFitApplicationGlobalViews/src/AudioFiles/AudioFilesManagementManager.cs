using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Shared.Framework.Components;

namespace ProFit.Application.GlobalViews.AudioFiles
{
    /// <summary>
    /// Handles all req. for getting audio data from File.
    /// </summary>
    public class AudioFilesManagementManager
    {
        #region Variables

        public const string AUDIO_FILES_MGMT_LIST_ALL = "List All";
        public const string AUDIO_FILES_MGMT_SOUNDVIEW = "SoundView";
        public const string AUDIO_FILES_MGMT_CALIBRATION_AUIDIO_FILE = "ISTSCalibration";    // Defines category ID in map for calibration audio file
        public const string AUDIO_FILES_MGMT_PFS = "PFS";

        public delegate void SelectedCategoryChangedEventHandler(object sender, EventArgs e);

        public delegate void SelectedAudioFileChangedEventHandler(object sender, EventArgs e);

        public delegate void CategoryDataChangedEventHandler(object sender, EventArgs e);

        public delegate void CategoryListChangedEventHandler(object sender, EventArgs e);


        /// <summary>
        /// Weak delegates keep handlers from holding their subscribers alive.
        /// </summary>
        private WeakMulticastDelegate<SelectedCategoryChangedEventHandler> _SelectedCategoryChanged;

        private WeakMulticastDelegate<SelectedAudioFileChangedEventHandler> _SelectedAudioFileChanged;

        private WeakMulticastDelegate<CategoryDataChangedEventHandler> _CategoryDataChanged;
        private WeakMulticastDelegate<CategoryListChangedEventHandler> _CategoryListChanged;
        private static AudioFilesManagementManager _instance;
        private readonly Category _listAllCategory;
        /// <summary>
        /// Class used to load data from the file.
        /// </summary>
        private readonly AudioFilesDataManager _dataManager;
        private Category _selectedCategory;
        private List<AudioFile> _selectedAudioFiles;

        #endregion

        #region Events

        [WeakEvent("_SelectedCategoryChanged")]
        public event SelectedCategoryChangedEventHandler SelectedCategoryChanged
        {
            add { WeakMulticastDelegate<SelectedCategoryChangedEventHandler>.Add(ref this._SelectedCategoryChanged, value); }
            remove { WeakMulticastDelegate<SelectedCategoryChangedEventHandler>.Remove(ref this._SelectedCategoryChanged, value); }
        }

        [WeakEvent("_SelectedAudioFileChanged")]
        public event SelectedAudioFileChangedEventHandler SelectedAudioFileChanged
        {
            add { WeakMulticastDelegate<SelectedAudioFileChangedEventHandler>.Add(ref this._SelectedAudioFileChanged, value); }
            remove { WeakMulticastDelegate<SelectedAudioFileChangedEventHandler>.Remove(ref this._SelectedAudioFileChanged, value); }
        }

        [WeakEvent("_CategoryDataChanged")]
        public event CategoryDataChangedEventHandler CategoryDataChanged
        {
            add { WeakMulticastDelegate<CategoryDataChangedEventHandler>.Add(ref this._CategoryDataChanged, value); }
            remove { WeakMulticastDelegate<CategoryDataChangedEventHandler>.Remove(ref this._CategoryDataChanged, value); }
        }

        [WeakEvent("_CategoryListChanged")]
        public event CategoryListChangedEventHandler CategoryListChanged
        {
            add { WeakMulticastDelegate<CategoryListChangedEventHandler>.Add(ref this._CategoryListChanged, value); }
            remove { WeakMulticastDelegate<CategoryListChangedEventHandler>.Remove(ref this._CategoryListChanged, value); }
        }

        #endregion
        /// <summary>
        /// With false, nothing is loaded, and Categories, AllAudioFiles and the data methods have
        /// no data behind them.
        /// </summary>
        public AudioFilesManagementManager(bool initialize)
        {
            if (true == initialize)
            {
                _dataManager = new AudioFilesDataManager();
                _dataManager.LoadData();

                List<Category> categories = new List<Category>();

                foreach (Category cat in _dataManager.Categories)
                {
                    cat.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                    categories.Add(cat);
                }

                // Null if the maps produced no list-all category. AddAudioFile checks for this
                // case.
                _listAllCategory = categories.FirstOrDefault(f => f.ID == AUDIO_FILES_MGMT_LIST_ALL);

                SortCategories(categories, false);

                Categories = categories;
            }
        }
        #region Accessors

        /// <summary>
        /// Created on first access. Creating it reads and migrates the map files.
        /// </summary>
        public static AudioFilesManagementManager Instance
        {
            get { return _instance ?? (_instance = new AudioFilesManagementManager(true)); }
        }

        public Category SelectedCategory
        {
            get
            {
                return this._selectedCategory;
            }

            set
            {
                this._selectedCategory = value;
                _SelectedCategoryChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public List<Category> Categories { get; }

        private void OnCategoryDataChanged()
        {
            _CategoryDataChanged?.Invoke(this, EventArgs.Empty);
        }

        public List<AudioFile> SelectedAudioFiles
        {
            get
            {
                return this._selectedAudioFiles;
            }

            set
            {
                this._selectedAudioFiles = value;
                _SelectedAudioFileChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public List<AudioFile> AllAudioFiles
        {
            get { return _listAllCategory.AudioFiles; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Updates the audio file.
        /// </summary>
        /// <param name="audioFile">The new audio file.</param>
        /// <remarks>Every category holding the audio file is sorted and refreshed.</remarks>
        public void UpdateAudioFile(AudioFile audioFile)
        {
            // find the category of the updated audio file and refresh it
            foreach (Category cat in Categories)
            {
                if (cat.AudioFiles.Any(f => f.ID == audioFile.ID))
                {
                    SortAudioFileList(cat, true);
                }
            }

            // update the audio file
            _dataManager.UpdateAudioFile(audioFile);
            OnCategoryDataChanged();
        }

        /// <summary>
        /// Sorts the category's audio file list.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="refresh">if set to <c>true</c> then it will refresh the category's audio file list.</param>
        private void SortAudioFileList(Category category, bool refresh)
        {
            category.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));

            if (refresh)
            {
                RefreshAudioFileList(category);
            }
        }

        /// <summary>
        /// Refreshes the audio file list.
        /// </summary>
        /// <param name="category">The category.</param>
        private void RefreshAudioFileList(Category category)
        {
            CollectionViewSource.GetDefaultView(category.AudioFiles).Refresh();
        }

        /// <summary>
        /// Adds the audio file to the specified category.
        /// </summary>
        /// <param name="selectedCategory">The category to have the audio file added to.</param>
        /// <param name="audioFile">The audio file.</param>
        /// <exception cref="NullReferenceException">If the selected category is null.</exception>
        public void AddAudioFile(Category selectedCategory, AudioFile audioFile)
        {
            if (null == selectedCategory)
            {
                throw new NullReferenceException("Selected category is null.");
            }

            // check for duplicates
            if (!selectedCategory.AudioFiles.Any(f => f.ID == audioFile.ID))
            {
                selectedCategory.AudioFiles.Add(audioFile);
                selectedCategory.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));

                // The list-all category has no row in the user map, so this call keeps its DataSet
                // changes to the chosen category.
                _dataManager.AddAudioFileToCategory(audioFile, selectedCategory);

                // make sure there aren't any duplicates in the list all category
                if (null != _listAllCategory && !_listAllCategory.AudioFiles.Any(f => f.ID == audioFile.ID))
                {
                    _listAllCategory.AudioFiles.Add(audioFile);
                    _listAllCategory.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                }

                OnCategoryDataChanged();
            }
        }

        /// <summary>
        /// Removes the audio files from the selected category.
        /// </summary>
        /// <param name="selectedCateogry">The selected category.</param>
        /// <param name="audioFiles">The audio files to be removed from the category.</param>
        /// <remarks>This list could either contain one or multiple audio files.</remarks>
        public void RemoveAudioFiles(Category selectedCateogry, List<AudioFile> audioFiles)
        {
            // One change event is raised for the whole batch.
            foreach (AudioFile audioFile in audioFiles)
            {
                RemoveAudioFile(selectedCateogry, audioFile);
            }

            OnCategoryDataChanged();
        }

        /// <summary>
        /// CHecks to see if the audio file is in any category other than the list all category and removes it from the map for each instance.
        /// </summary>
        /// <param name="selectedCateogry">The selected category.  This is used to decide if audio file would be deleted or just removed from a category.</param>
        /// <param name="audioFile">The audio file.</param>
        private void RemoveAudioFile(Category selectedCateogry, AudioFile audioFile)
        {
            bool deleteAudioFile = true;
            List<Tuple<Category, AudioFile>> collectionToRemoveAudioFrom = new List<Tuple<Category, AudioFile>>();

            // check to see if it is the list all category
            if (selectedCateogry == _listAllCategory)
            {
                // also remove the audio file from any other categories it may appear
                foreach (Category cat in Categories)
                {
                    AudioFile audio = cat.AudioFiles.FirstOrDefault(f => f.ID == audioFile.ID);

                    if (null != audio)
                    {
                        collectionToRemoveAudioFrom.Add(new Tuple<Category, AudioFile>(cat, audio));
                    }
                }

            }
            else
            {
                // The file's map row is deleted only if no other user category still holds it.
                foreach (Category cat in Categories.Where(f => f != _listAllCategory && f != selectedCateogry))
                {
                    // check to see if the audio file is in another category
                    if (cat.AudioFiles.Any(f => f.ID == audioFile.ID))
                    {
                        deleteAudioFile = false;
                        break;
                    }
                }

                if (deleteAudioFile && null != _listAllCategory)
                {
                    // delete the audio file
                    collectionToRemoveAudioFrom.Add(new Tuple<Category, AudioFile>(_listAllCategory, audioFile));
                }

                // remove it from the selected category
                collectionToRemoveAudioFrom.Add(new Tuple<Category, AudioFile>(selectedCateogry, audioFile));
            }

            // remove the audio file from the correct categories
            foreach (Tuple<Category, AudioFile> o in collectionToRemoveAudioFrom)
            {
                // Removes by reference, using the instance found in that category.
                o.Item1.AudioFiles.Remove(o.Item2);
                _dataManager.RemoveAudioFileFromCategory(o.Item2, o.Item1);
                CollectionViewSource.GetDefaultView(o.Item1.AudioFiles).Refresh();
            }

            if (deleteAudioFile)
            {
                _dataManager.RemoveAudioFile(audioFile);
            }
        }

        /// <summary>
        /// Sorts the categories.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="refresh">if set to <c>true</c> then it will refresh the category list.</param>
        /// <remarks>Sorts the categories, so the list all catetory appears at the top.</remarks>
        private void SortCategories(List<Category> categories, bool refresh)
        {
            // List-all sorts first. All other categories sort by DisplayName.
            categories.Sort((a, b) => a.ID == AUDIO_FILES_MGMT_LIST_ALL ? -1 : b.ID == AUDIO_FILES_MGMT_LIST_ALL ? 1 : a.DisplayName.CompareTo(b.DisplayName));

            if (refresh)
            {
                RefreshCategoryList(categories);
            }
        }

        /// <summary>
        /// Refreshes the category list.
        /// </summary>
        /// <param name="categories">The categories.</param>
        private void RefreshCategoryList(List<Category> categories)
        {
            CollectionViewSource.GetDefaultView(categories).Refresh();
        }

        /// <summary>
        /// Adds a user defined category.
        /// </summary>
        /// <param name="category">The new category to add.</param>
        /// <exception cref="System.ArgumentNullException">If the category is null.</exception>
        /// <exception cref="System.Exception">If the category already exists.</exception>
        public void AddCategory(Category category)
        {
            if (null == category)
            {
                throw new ArgumentNullException("category");
            }

            // search for existing category
            if (this.Categories.Any(f => f.DisplayName == category.DisplayName))
            {
                throw new Exception("Duplicate category");
            }

            // Don't save off a category with an empty name
            if (string.IsNullOrEmpty(category.DisplayName))
            {
                return;
            }

            this.Categories.Add(category);
            SortCategories(Categories, true);

            _dataManager.AddCategory(category);
            SelectedCategory = category;

            OnCategoryDataChanged();
        }

        /// <summary>
        /// Updates the category.
        /// </summary>
        /// <param name="category">The updated category.</param>
        public void UpdateCategory(Category category)
        {
            SortCategories(Categories, true);
            _dataManager.UpdateCategory(category);
        }

        /// <summary>
        /// Removes the category.
        /// </summary>
        /// <param name="category">The category to be removed.</param>
        public void RemoveCategory(Category category)
        {
            // The index is taken before removal, so selection moves to the category that shifts
            // into its place. For example, removing index 2 of 5 selects the new index 2, and
            // removing index 4 of 5 selects the new last one.
            var index = Categories.IndexOf(category);
            // A copy is passed because removing files changes category.AudioFiles while the loop
            // runs.
            RemoveAudioFiles(category, new List<AudioFile>(category.AudioFiles));

            RemoveCategoryData(category);

            if (category == this.SelectedCategory)
            {
                // select the category at the index or the last one
                if (index < Categories.Count)
                {
                    this.SelectedCategory = Categories[index];
                }
                else
                {
                    this.SelectedCategory = Categories.LastOrDefault();
                }
            }

            RefreshCategoryList(Categories);
            OnCategoryDataChanged();
        }

        /// <summary>
        /// Removes the category from the list and the XMap file.
        /// </summary>
        /// <param name="category">The category to be removed.</param>
        private void RemoveCategoryData(Category category)
        {
            Categories.Remove(category);
            _dataManager.RemoveCategory(category);
        }

        public void Save()
        {
            _dataManager.Save();
            OnCategoryDataChanged();
        }
        #endregion
    }
}
