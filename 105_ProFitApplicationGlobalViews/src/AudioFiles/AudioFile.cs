using System.IO;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.AudioFiles
{
    /// <summary>
    /// Audio file object
    /// </summary>
    public class AudioFile : PropertyChangedViewModel
    {
        private string _id;
        private string _type;
        /// <summary>
        /// Only Copy sets this true.
        /// </summary>
        private bool _isCopy = false;
        private string _stringKey;
        private string _displayName;
        private string _audioFilePath;
        private int _defaultVolume;

        /// <summary>
        /// Audio file
        /// </summary>
        public AudioFile()
        {
        }

        /// <summary>
        /// The id for the AudioFile
        /// </summary>
        /// <value>The identifier.</value>
        public string ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value, "ID"); }
        }

        /// <summary>
        /// Where this audio file is located PFS / custom
        /// </summary>
        /// <value>PFS or custom</value>
        public string Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value, "Type"); }
        }

        /// <summary>
        /// Is the preference only a copy
        /// </summary>
        /// <value><c>true</c> if this instance is copy; otherwise, <c>false</c>.</value>
        public bool IsCopy
        {
            get { return _isCopy; }
            set { SetProperty(ref _isCopy, value, "IsCopy"); }
        }

        /// <summary>
        /// Is this file not included in PFS
        /// </summary>
        public bool IsCustomAudioFile { get { return Type != "PFS" || string.IsNullOrEmpty(StringKey); } }

        /// <summary>
        /// The string key that can be translated
        /// </summary>
        /// <value>The string key.</value>
        public string StringKey
        {
            get { return _stringKey; }
            set
            {
                // The display name is recomputed from the translation only when the key actually
                // changes, and that overwrites any name set directly before.
                if (SetProperty(ref _stringKey, value, "StringKey"))
                {
                    DisplayName = UITranslator.GetString(value);
                }
            }
        }

        /// <summary>
        /// The display name
        /// </summary>
        /// <value>The name of the display from the translated string key.</value>
        public string DisplayName
        {
            // Falls back to ID and then StringKey while no display name is set.
            get { return _displayName ?? ID ?? StringKey; }
            set { SetProperty(ref _displayName, value, "DisplayName"); }
        }

        /// <summary>
        /// The path to the audio file
        /// </summary>
        /// <value>Path to the file</value>
        public string AudioFilePath
        {
            get { return _audioFilePath; }
            set
            {
                if (SetProperty(ref _audioFilePath, value, "AudioFilePath"))
                {
                    // AudioFileName is derived from the path, so it is announced whenever the path
                    // changes.
                    OnPropertyChanged("AudioFileName");
                }
            }
        }

        /// <summary>
        /// The file name of the audio file
        /// </summary>
        /// <value>The string value of the file name.</value>
        public string AudioFileName
        {
            // Gives null when the path is null.
            get { return Path.GetFileName(_audioFilePath); }
        }

        /// <summary>
        /// The default volume.
        /// </summary>
        public int DefaultVolume
        {
            get { return _defaultVolume; }
            set { SetProperty(ref _defaultVolume, value, "DefaultVolume"); }
        }

        /// <summary>
        /// Copies the audio file.
        /// </summary>
        /// <returns>A copy of the audio file.</returns>
        public AudioFile Copy()
        {
            // Fields are set directly, so no change notifications fire and the key setter does not
            // re-translate. The copy gets a fresh ID, carries the resolved display name (which may
            // be the original's ID), and is marked as a copy.
            var file = new AudioFile();
            file._id = System.Guid.NewGuid().ToString();
            file._type = this.Type;
            file._stringKey = this.StringKey;
            file._displayName = this.DisplayName;
            file._audioFilePath = this.AudioFilePath;
            file._defaultVolume = this.DefaultVolume;
            file._isCopy = true;

            return file;
        }
    }
}
