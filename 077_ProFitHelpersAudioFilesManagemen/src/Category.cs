/*
 * Bindable audio category holding its file list, ID, type and display name, with the display name
 * derived from a translated string key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Helpers.AudioFilesManagementLogicCore
{
	public class Category : PropertyChangedViewModel
	{
		private List<AudioFile> _AudioFiles;
		public List<AudioFile> AudioFiles
		{
			get { return _AudioFiles; }
			set { SetProperty(ref _AudioFiles, value, "AudioFiles"); }
		}

		private string _id;
		public string ID
		{
			get { return _id; }
			set { SetProperty(ref _id, value, "ID"); }
		}

		private string _type;
		public string Type
		{
			get { return _type; }
			set { SetProperty(ref _type, value, "Type"); }
		}

		private string _displayName;
		public string DisplayName
		{
			get { return _displayName; }
			set { SetProperty(ref _displayName, value, "DisplayName"); }
		}

		private string _stringKey;
		public string StringKey
		{
			get { return _stringKey; }
			// Only when the key actually changes is DisplayName replaced, by the translation or by
			// the raw key if the lookup returns null.
			set { if(SetProperty(ref _stringKey, value, "StringKey")) DisplayName = ProFit.Framework.Components.UITranslator.GetString(value) ?? value; }
		}

		/// <summary>
		/// determines enabling of editing fields for a category
		/// </summary>
		public bool IsCustomCategory
		{
			// False only for a PFS category with a string key; for example, Type PFS with an empty
			// key still counts as custom.
			get { return Type != AudioFilesManagementManager.AUDIO_FILES_MGMT_PFS || string.IsNullOrEmpty(StringKey); }
		}

		public Category() { }

        public void AddAudioFile(AudioFile file, bool refresh)
        {
            // Files are matched by ID, so a second file with the same ID is silently skipped;
            // AudioFiles must already be assigned.
            if (!AudioFiles.Any(f => f.ID == file.ID))
            {
                AudioFiles.Add(file);
                if (refresh)
                {
                    Refresh();
                }
            }
        }

        public void Refresh()
        {
            CollectionViewSource.GetDefaultView(AudioFiles).Refresh();
        }
    }
}
