/*
 * Keeps a most-recent-first list of AudiogramData, persisted as RecentAudiograms.xml in the folder
 * given to the constructor. AddNew moves a duplicate to the front, caps the list at
 * MaxNumberOfRecentAudiograms and rewrites the file after each addition. Deserialize replaces the
 * list with the file's contents.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PRINOZO.Common.Serialization;

namespace ProFit.OfficeSystem.Standalone
{
    public class AudiogramDataCollection
    {
        public int MaxNumberOfRecentAudiograms { get; } = 20;
        private ObservableCollection<AudiogramData> _dataList;

        private readonly string _filePath;

        /// <summary>
        /// Leaves both the list and the file path null.
        /// </summary>
        public AudiogramDataCollection()
        {
        }

        public AudiogramDataCollection(string filePath) :
            this(filePath, new ObservableCollection<AudiogramData>())
        {
        }

        public AudiogramDataCollection(string filePath, ObservableCollection<AudiogramData> dataList)
        {
            _dataList = dataList;
            // A backslash joins the folder and the file name.
            _filePath = filePath + @"\RecentAudiograms.xml";
        }

        public IList<AudiogramData> DataList => _dataList;

        public void Serialize()
        {
            new YaxSerializer<ObservableCollection<AudiogramData>>().SerializeToFile(_dataList, _filePath);
        }

        public void Deserialize()
        {
            YaxSerializer<ObservableCollection<AudiogramData>> serializer = new ();
            try
            {
                _dataList = serializer.DeserializeFromFile(_filePath);
            }
            catch
            {
                // Any read or parse failure, such as a missing file, gives an empty list.
                _dataList = new ObservableCollection<AudiogramData>();
            }
        }

        #region Public Methods

        #region Utilities

        public void AddNew(AudiogramData data)
        {
            // Contains uses AudiogramData.Equals, so an entry with equal thresholds but a
            // different date counts as a duplicate and is removed.
            if (_dataList.Contains(data))
                _dataList.Remove(data);

            // With 20 entries, index 19 is dropped before the insert, so the count stays at 20.
            if (_dataList.Count >= MaxNumberOfRecentAudiograms)
                _dataList.RemoveAt(MaxNumberOfRecentAudiograms - 1);

            _dataList.Insert(0, data);
            Serialize();
        }

        #endregion

        #endregion
    }
}
