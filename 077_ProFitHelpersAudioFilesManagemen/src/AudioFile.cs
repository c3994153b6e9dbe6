/*
 * Holds one audio entry as a bindable object, with each setter going through SetProperty so change
 * notifications fire only on real changes. Two setters do extra work: setting StringKey translates
 * it into DisplayName, and setting AudioFilePath also raises a notification for the derived
 * AudioFileName. Copy builds a new entry with a fresh GUID as its ID and IsCopy set.
 */
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using System.IO;
using System;

namespace ProFit.Helpers.AudioFilesManagementLogicCore
{
    public class AudioFile : PropertyChangedViewModel
    {
        public AudioFile()
        {

        }

        private string _id;
        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        private string _type;
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                SetProperty(ref _type, value);
            }
        }

        private bool _isCopy;
        public bool IsCopy
        {
            get
            {
                return _isCopy;
            }
            set
            {
                SetProperty(ref _isCopy, value);
            }
        }

        /// <summary>
        /// True for any Type other than "PFS", and also for a "PFS" entry with a null or empty
        /// StringKey; for example, Type "PFS" with StringKey "" counts as custom.
        /// </summary>
        public bool IsCustomAudioFile
        {
            get
            {
                return (Type != "PFS" || String.IsNullOrEmpty(StringKey));
            }
        }

        private string _stringKey;
        public string StringKey
        {
            get
            {
                return _stringKey;
            }
            set
            {
                // Translation runs only when the key actually changes, and it overwrites any
                // DisplayName set earlier, so setting StringKey after DisplayName replaces that
                // name.
                if (SetProperty(ref _stringKey, value))
                {
                    DisplayName = UITranslator.GetString(value);
                }
            }
        }

        private string _displayName;
        public string DisplayName
        {
            get
            {
                // Falls back to ID, then StringKey, when no name has been set.
                return _displayName ?? ID ?? StringKey;
            }
            set
            {
                SetProperty(ref _displayName, value);
            }
        }

        private string _audioFilePath;
        public string AudioFilePath
        {
            get
            {
                return _audioFilePath;
            }
            set
            {
                // AudioFileName has no field of its own, so bound views are told to re-read it
                // whenever the path changes.
                if (SetProperty(ref _audioFilePath, value))
                    OnPropertyChanged("AudioFileName");
            }
        }

        public string AudioFileName
        {
            get
            {
                return Path.GetFileName(_audioFilePath);
            }
        }

        private int _defaultVolume;
        public int DefaultVolume
        {
            get
            {
                return _defaultVolume;
            }
            set
            {
                SetProperty(ref _defaultVolume, value);
            }
        }
        /// <summary>
        /// Writes the fields directly, so no notifications fire and the StringKey translation is
        /// not run again; the current DisplayName, fallback included, is fixed into the copy's own
        /// name.
        /// </summary>
        public AudioFile Copy()
        {
            return new AudioFile
            {
                _id = Guid.NewGuid().ToString(),
                _type = Type,
                _stringKey = StringKey,
                _displayName = DisplayName,
                _audioFilePath = AudioFilePath,
                _defaultVolume = DefaultVolume,
                _isCopy = true
            };
        }
    }
}
