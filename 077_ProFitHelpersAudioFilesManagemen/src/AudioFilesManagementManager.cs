using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Helpers.SoundEnvironments.FMOD;

namespace ProFit.Helpers.AudioFilesManagementLogicCore
{
	/// <summary>
	/// Holds the sample library in memory and mirrors every add, remove and rename to the data
	/// manager so both stay in step.
	/// </summary>
	public class AudioFilesManagementManager
	{
		#region Constants

		public const string AUDIO_FILES_MGMT_LIST_ALL = "List All";
		public const string AUDIO_FILES_MGMT_SOUNDVIEW = "SoundView";
		public const string AUDIO_FILES_MGMT_CALIBRATION_AUIDIO_FILE = "ISTSCalibration";
		public const string AUDIO_FILES_MGMT_PFS = "PFS";

		#endregion

		#region Events

		public delegate void SelectedCategoryChangedEventHandler(object sender, EventArgs e);

		public delegate void SelectedAudioFileChangedEventHandler(object sender, EventArgs e);

		public delegate void CategoryDataChangedEventHandler(object sender, EventArgs e);

        public delegate void CategoryListChangedEventHandler(object sender, EventArgs e);

		public event SelectedCategoryChangedEventHandler SelectedCategoryChanged;

		public event SelectedAudioFileChangedEventHandler SelectedAudioFileChanged;

		public event CategoryDataChangedEventHandler CategoryDataChanged;

        public event CategoryListChangedEventHandler CategoryListChanged;
		#endregion

		#region singleton

		private static AudioFilesManagementManager _Instance;

		public static AudioFilesManagementManager Instance
		{
			// Lazily creates the shared instance with initialize true, so the data loads on first
			// access. The check is not locked, so two threads could each build one.
			get { return _Instance ?? (_Instance = new AudioFilesManagementManager(true)); }
		}

		#endregion




		#region Constructors

		/// <summary>
		/// Creates an empty manager; Categories stays null and CurrentAudioLocale would fail, so
		/// only the initializing path is usable for real work.
		/// </summary>
		public AudioFilesManagementManager()
			: this(false)
		{
		}

		public AudioFilesManagementManager(bool initialize)
		{
			if (initialize)
			{

				_dataManager = new AudioFilesDataManager();
				_dataManager.LoadData();

				List<Category> tempCategories = new List<Category>();

				foreach (var category in _dataManager.Categories)
				{
					// Files are sorted by DisplayName before the categories are ordered, so every
					// list starts out in display order.
					category.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
					tempCategories.Add(category);
				}
				// If no category has the "List All" ID this stays null; AllAudioFiles would then
				// throw, while AddAudioFile skips the mirror step.
				_listAllCategory = tempCategories.FirstOrDefault(f => f.ID == AUDIO_FILES_MGMT_LIST_ALL);
				SortCategories(tempCategories, false);
				Categories = tempCategories;

                // Runs after the data load because the locale comes from the loaded data manager.
                LoadCurrentAudioLocale();
			}
		}

		#endregion

		#region locale

		/// <summary>
		/// Loads the current audio locale.
		/// </summary>
		private void LoadCurrentAudioLocale()
		{
            SoundEnvironmentManagerBase.Instance.SetDefaultAudioLocale(CurrentAudioLocale);
		}

		#endregion

		#region Properties

		/// <summary>
		/// populated on data manager creation, shouldn't ever change
		/// </summary>
		public AudioLocale CurrentAudioLocale
		{
			get
			{
				return _dataManager.Locale;
			}
		}
		public string MediaMapFolder
		{
			get
			{
				return AudioFilesDataManager.MediaMapFolder;
			}
		}

		private Category _selectedCategory;
		public Category SelectedCategory
		{
			get { return _selectedCategory; }
			set
			{
				_selectedCategory = value;
				OnSelectedCategoryChanged();
			}
		}

		public List<Category> Categories { get; private set; }
		/// <summary>
		/// called when a field on an existing item changes, eg categorydisplayname
		/// </summary>
		private void OnCategoryDataChanged()
		{
			var evt = CategoryDataChanged;
			if (evt != null)
			{
				evt(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// list of selected audio files
		/// </summary>
		public List<AudioFile> _selectedAudioFiles;

		public List<AudioFile> SelectedAudioFiles
		{
			get
			{
				return _selectedAudioFiles;
			}
			set
			{
				_selectedAudioFiles = value;

				OnSelectedAudioFileChanged();
			}
		}
		#endregion

		private readonly AudioFilesDataManager _dataManager;

	    private Category _listAllCategory;

		/// <summary>
		/// This is the same list object held by the "List All" category, not a copy.
		/// </summary>
		public List<AudioFile> AllAudioFiles
		{
			get
			{
				return _listAllCategory.AudioFiles;
			}
		}

		public void UpdateAudioFile(AudioFile audioFile)
		{
			foreach (var category in Categories)
			{
				// Re-sorting each category that holds the file keeps "List All" sorted too, since
				// it holds every file.
				if (category.AudioFiles.Any(f => f.ID == audioFile.ID)) //sort in cat where file is located, will also re sort it in ListAll
				{
					SortAudioFileList(category, true);
				}
			}
            // The in-memory sort and view refresh happen before the data manager is told, then a
            // single data-changed event is raised.
            _dataManager.UpdateAudioFile(audioFile);
			OnCategoryDataChanged();
		}



		private void SortAudioFileList(Category category, bool refresh)
		{
			category.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));

			if (refresh) { RefreshAudioFileList(category); }
		}

		private void RefreshAudioFileList(Category category)
		{
			CollectionViewSource.GetDefaultView(category.AudioFiles).Refresh();
		}


		/// <summary>
		/// Add an audio file to the library. add to Listall too if not already exists
		/// </summary>
		/// <param name="selectedCategory"></param>
		/// <param name="audioFile"></param>
		public void AddAudioFile(Category selectedCategory, AudioFile audioFile)
		{
			if (selectedCategory == null)
			{
				// NullReferenceException is thrown on purpose here, not ArgumentNullException as
				// AddCategory uses.
				throw new NullReferenceException("Selected category is null.");
			}


			// Matching is by ID, so adding the same file twice is a no-op with no event.
			if (!selectedCategory.AudioFiles.Any(f => f.ID == audioFile.ID))
			{
				//sort the category list since we're adding a new ones
				selectedCategory.AudioFiles.Add(audioFile);
				selectedCategory.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
				_dataManager.AddAudioFileToCategory(audioFile, selectedCategory);

				// The file is mirrored into "List All" only if it is not there yet, because it may
				// already sit there through another category.
				if (_listAllCategory != null && !_listAllCategory.AudioFiles.Any(f => f.ID == audioFile.ID))
				{
					_listAllCategory.AudioFiles.Add(audioFile);
					_listAllCategory.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
				}

				OnCategoryDataChanged();

			}
		}

		/// <summary>
		/// attempt to remove an audiofile from the selected category.
		/// if removing from listAllAnd there are other files with the same name
		/// DO NOT FORGET TO Refresh the view if SelectedAudioFileIndex == 0 and we are removing somewhere other than listall
		/// </summary>
		/// <param name="selectedCateogry"></param>
		/// <param name="audioFiles"></param>
		public void RemoveAudioFiles(Category selectedCateogry, List<AudioFile> audioFiles)
		{
			// Each file is removed on its own; the data-changed event fires once after the whole
			// batch.
			foreach (var audioFile in audioFiles)
				RemoveAudioFile(selectedCateogry, audioFile);

			OnCategoryDataChanged();
		}

		private void RemoveAudioFile(Category selectedCateogry, AudioFile audioFile)
		{
			bool deleteMedia = false;
			List<Tuple<Category, AudioFile>> removalList = new List<Tuple<Category, AudioFile>>();
			// Removing from "List All" takes the file out of every category that holds it, but the
			// media is not deleted on this path.
			if (selectedCateogry == _listAllCategory)
			{
				foreach (var category in Categories)
				{
					AudioFile wrapper = category.AudioFiles.FirstOrDefault(f => f.ID == audioFile.ID);
					if (wrapper != null)
					{
						removalList.Add(new Tuple<Category, AudioFile>(category, wrapper));
					}
				}

			}
			else
			{
				// Media is deleted only when no category other than "List All" and this one still
				// holds the file. Example: a file in A and B removed from A keeps its media and
				// stays in "List All".
				deleteMedia = true; //selectedCateogry != _listAllCategory

				//loop thru all categories (except for selectedCategory and listAllCategories
				//to check to see if this audiofile is located in any of the remaining cats.  check will test using the file id
				foreach (var category in Categories.Where(f => f != _listAllCategory && f != selectedCateogry))
				{
					if (category.AudioFiles.Any(f => f.ID == audioFile.ID))
					{
						deleteMedia = false;
						break;  //match found, we will not attempt to delete the media asssociated with the audiofile
					}
				}

				//if audiofile doesn't appear in any other cat (besides listall) then remove audiofile and assoc media
				if (deleteMedia && _listAllCategory != null)
					removalList.Add(new Tuple<Category, AudioFile>(_listAllCategory, audioFile));

				removalList.Add(new Tuple<Category, AudioFile>(selectedCateogry, audioFile));

			}

			foreach (var item in removalList)
			{
				// The removal list is filled first and applied afterwards, because removing inside
				// the loop over Categories would change the lists being read.
				item.Item1.AudioFiles.Remove(item.Item2);

				_dataManager.RemoveAudioFileFromCategory(item.Item2, item.Item1);

				CollectionViewSource.GetDefaultView(item.Item1.AudioFiles).Refresh();
			}
			// Media is deleted only after every category link is gone.
			if (deleteMedia)
				_dataManager.RemoveAudioFile(audioFile);


		}

		#region Categories

		private void SortCategories(List<Category> categories, bool refresh)
		{
			// Custom sort biased to ListAll category then assending on DisplayName
			categories.Sort((a, b) => (a.ID == AUDIO_FILES_MGMT_LIST_ALL) ? -1 : (b.ID == AUDIO_FILES_MGMT_LIST_ALL) ? 1 : a.DisplayName.CompareTo(b.DisplayName));

			if (refresh) { RefreshCategoryList(categories); }
		}

		private void RefreshCategoryList(List<Category> categories)
		{
			CollectionViewSource.GetDefaultView(categories).Refresh();
        }




		public void AddCategory(Category category)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}

			// Don't allow duplicate categories
			if (Categories.Any(f => f.DisplayName == category.DisplayName))
			{
				throw new Exception("Duplicate category");
			}

			// Do nothing if the display name is empty
			if (string.IsNullOrEmpty(category.DisplayName))
			{
				return;
			}

			Categories.Add(category);

			SortCategories(Categories, true);

			_dataManager.AddCategory(category);

			// Setting SelectedCategory raises SelectedCategoryChanged before CategoryDataChanged.
			SelectedCategory = category;

			OnCategoryDataChanged();
		}

		//update/rename category
		public void UpdateCategory(Category category)
		{
			// Renaming can move a category, so the list is re-sorted and refreshed before the data
			// manager is told.
			SortCategories(Categories, true);
			_dataManager.UpdateCategory(category);
		}

		/// <summary>
		/// delete a category requires additional steps.  remove all audiofiles in that category first
		/// possibly deleting that file from disk then remove the cat from categories and finally delete
		/// cat reference in datamanager
		/// </summary>
		/// <param name="category"></param>
		public void RemoveCategory(Category category)
		{
			// The index is read before removal so selection can move to the category that slides
			// into this slot, or to the last one when this was the last.
			var categoryIndex = Categories.IndexOf(category);

			// A copy is passed because RemoveAudioFile changes category.AudioFiles while the files
			// are being walked.
			RemoveAudioFiles(category, new List<AudioFile>(category.AudioFiles));

			RemoveCategoryData(category);

			if (category == SelectedCategory)
			{
				// Example: removing index 2 of 4 leaves 3, so index 2 now holds the next category;
				// removing index 3 falls back to the last one.
				if (categoryIndex < Categories.Count)
				{
					SelectedCategory = Categories[categoryIndex];
				}
				else
				{
					SelectedCategory = Categories.LastOrDefault();
				}
			}

			RefreshCategoryList(Categories);

			OnCategoryDataChanged();
		}

		/// <summary>
		/// remove the category entirely (after all audiofiles are gone)
		/// </summary>
		/// <param name="category"></param>
		private void RemoveCategoryData(Category category)
		{
			Categories.Remove(category);
			_dataManager.RemoveCategory(category);
		}

		#endregion

		public void Save()
		{
            _dataManager.Save();

			OnCategoryDataChanged();
		}

		private void OnSelectedCategoryChanged()
		{
			var evt = SelectedCategoryChanged;

			// Call the event
			if (evt != null)
			{
				evt(this, EventArgs.Empty);
			}
		}

		private void OnSelectedAudioFileChanged()
		{
			var evt = SelectedAudioFileChanged;

			// Call the event
			if (evt != null)
			{
				evt(this, EventArgs.Empty);
			}
		}
	}
}
