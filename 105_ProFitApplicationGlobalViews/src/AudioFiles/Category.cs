/*
 * Holds one group of audio files as a bindable view model. Every setter raises change notification
 * through SetProperty. Setting StringKey also fills DisplayName from UITranslator, and falls back
 * to the key itself when no translation comes back. AddAudioFile keeps the list unique by ID and
 * can refresh the default collection view over it.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.GlobalViews.AudioFiles
{
    public class Category : PropertyChangedViewModel
    {
        private List<AudioFile> _AudioFiles;
        public List<AudioFile> AudioFiles
        {
            get { return _AudioFiles; }
            set { SetProperty(ref _AudioFiles, value); }
        }

        private string _id;
        public string ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value); }
        }


        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }

        private string _stringKey;
        public string StringKey
        {
            get { return _stringKey; }
            set
            {
                // DisplayName is rewritten only when SetProperty reports a change. A null
                // translation leaves the raw key as the display name.
                if (SetProperty(ref _stringKey, value))
                {
                    DisplayName = UITranslator.GetString(value)
                        ?? value;
                }
            }
        }

        public bool IsCustomCategory
        {
            // True for any category whose Type is not "PFS", and for a "PFS" category with a null
            // or empty string key.
            get { return Type != "PFS" || string.IsNullOrEmpty(StringKey); }
        }

        public Category()
        {
        }

        public void AddAudioFile(AudioFile file, bool refresh)
        {
            // AudioFiles must already be set before this call. A file whose ID is already present
            // is ignored, and no refresh happens.
            if (!AudioFiles.Any(f=>f.ID == file.ID))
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
