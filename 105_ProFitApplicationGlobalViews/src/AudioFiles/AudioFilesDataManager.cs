/*
 * Builds the in-memory lists of audio files and categories from two XML map files, one in the
 * default media map directory and one per user under local application data, and keeps the user
 * map as a DataSet that the editing methods change and Save writes back. The constructor only
 * works out the file names and creates the user folder. LoadData must run before any editing
 * method, because they all read _UserData, which is null until then. LoadData migrates or seeds
 * the user map, loads the default map, strips PFS audio rows from the user map, loads the user map
 * on top, and then appends a category holding every loaded audio file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Configuration;
using ProFitStringEnums;

namespace ProFit.Application.GlobalViews.AudioFiles
{
    public class AudioFilesDataManager
    {
        /// <summary>
        /// The user map as returned by the second LoadData pass; the add, update and remove methods
        /// edit its tables and Save writes it to _UserMapFileName.
        /// </summary>
        private DataSet _UserData;
        /// <summary>
        /// Bare map file name. It is shared by the user map, the default map and every older folder
        /// checked during migration, and it depends on the target audience and locale preferences.
        /// </summary>
        private string _MapLocalName;
        private string _UserMapFileName;
        private string _InspireMapFileName;

        /// <summary>
        /// Filled by both LoadData passes in order, default map first, with at most one entry per
        /// ID.
        /// </summary>
        private List<AudioFile> _AudioFiles = new List<AudioFile>();
        /// <summary>
        /// Categories in load order, with the list-all category appended last by
        /// CreateListAllCategory.
        /// </summary>
        private List<Category> _Categories = new List<Category>();

        /// <summary>
        /// Reads the general preferences once, so the file names stay fixed for this instance.
        /// Example: audience X and locale Y give AudioFilesMap.X.Y.xml, both under MediaMapFolder
        /// and under the default media map directory.
        /// </summary>
        public AudioFilesDataManager()
        {
            GeneralTabUserPreferencesFacade generalAccessUserPreferences = new GeneralTabUserPreferencesFacade();
            // Created before anything copies or writes into MediaMapFolder.
            CreateInspireLocalApplicationDataDirectory();
            _MapLocalName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "AudioFilesMap.{0}.{1}.xml", generalAccessUserPreferences.TargetAudience, generalAccessUserPreferences.Locale);
            _UserMapFileName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", MediaMapFolder, Path.DirectorySeparatorChar, _MapLocalName);

            // This is the path where the inspire media data file is stored (default)
            _InspireMapFileName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", AppPathManager.DefaultMediaMapDirectory, Path.DirectorySeparatorChar, _MapLocalName);
        }

        /// <summary>
        /// The order matters: the user map must exist before it is cleaned, and the default map
        /// must load first so that its entries win on duplicate IDs.
        /// </summary>
        public void LoadData()
        {
            // Runs first so that a user map file exists before RemoveInspireEntries reads it.
            CopyOldData();

            // Load the Inspire map into the _AudioFiles prior to loading the user map
            LoadData(_InspireMapFileName);

            // An XmlException comes either from malformed XML or from the missing-table check in
            // RemoveInspireEntries. Either way the user map is overwritten with the default map's
            // categories and no audio or mapping rows.
            try
            {
                RemoveInspireEntries(_UserMapFileName);
            }
            catch(XmlException)
            {
                // Looks like the localappData has a corrupted file
                // Lets recreate it
                RecreateMediaFile();
            }

            // Load the user map
            _UserData = LoadData(_UserMapFileName);

            // Must follow both loads, since the list-all category copies whatever _AudioFiles
            // holds at this point.
            CreateListAllCategory();
        }

        /// <summary>
        /// Overwrites the user map with the default map's schema plus only the ID, Type and
        /// DisplayName of its Category rows. The schema is written along with the data so that
        /// later reads keep the same tables and relations.
        /// </summary>
        private void RecreateMediaFile()
        {
            using (DataSet inspireDataSet = new DataSet())
            {
                inspireDataSet.ReadXml(_InspireMapFileName);
                using (DataSet audioMapSchema = new DataSet())
                {
                    audioMapSchema.ReadXmlSchema(_InspireMapFileName);  //This should just include audio path specifications
                    foreach (DataRow catDataRow in inspireDataSet.Tables["Category"].Rows)
                    {
                        DataRow newAudioRow = audioMapSchema.Tables["Category"].NewRow();
                        newAudioRow["ID"] = catDataRow["ID"].ToString();
                        newAudioRow["Type"] = catDataRow["Type"].ToString();
                        newAudioRow["DisplayName"] = catDataRow["DisplayName"];
                        audioMapSchema.Tables["Category"].Rows.Add(newAudioRow);
                    }
                    audioMapSchema.WriteXml(_UserMapFileName, XmlWriteMode.WriteSchema);
                }
            }
        }

        /// <summary>
        /// Migration runs only when no user map exists yet. The older folders are tried in order:
        /// MapFolder_4_1, then MapFolderPreInspire_4_1, then MapFolderPreInspire_3_0. The first one
        /// holding a map of the same name has it moved into MediaMapFolder along with its .md5 and
        /// .wfm files, and later folders are not examined.
        /// </summary>
        private void CopyOldData()
        {
            // Let's see if the user has anything saved already
            if (!File.Exists(_UserMapFileName))
            {
                string oldFileName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", MapFolder_4_1, Path.DirectorySeparatorChar, _MapLocalName);
                if (File.Exists(oldFileName))
                {
                    // If the file exists from 4.1, copy it to our new map folder
                    File.Copy(oldFileName, _UserMapFileName);
                    // Now delete the 4.1 one so that we don't have two copies of this file
                    File.Delete(oldFileName);

                    // Copy over correction factor values to new Preferences location
                    CopyFilesToNewMapLocation(MapFolder_4_1, "*.md5");
                    // These copies never overwrite a file already in MediaMapFolder, and the
                    // originals stay in the old folder.
                    CopyFilesToNewMapLocation(MapFolder_4_1, "*.wfm");
                }
                else
                {
                    string olderDir = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", MapFolderPreInspire_4_1, Path.DirectorySeparatorChar, _MapLocalName);
                    if (File.Exists(olderDir))
                    {
                        // If the file exists from pre-inspire 4.1, copy it to our new map folder
                        File.Copy(olderDir, _UserMapFileName);
                        // Now delete the pre-inspire 4.1 one so that we don't have two copies of this file
                        File.Delete(olderDir);

                        // Copy over correction factor values to new Preferences location
                        CopyFilesToNewMapLocation(MapFolderPreInspire_4_1, "*.md5");
                        CopyFilesToNewMapLocation(MapFolderPreInspire_4_1, "*.wfm");
                    }
                    else
                    {
                        // MapFolderPreInspire_3_0 is the local application data root itself, so
                        // this checks for the map directly in that folder.
                        string oldDir = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", MapFolderPreInspire_3_0, Path.DirectorySeparatorChar, _MapLocalName);
                        if (File.Exists(oldDir))
                        {
                            // If the file exists from pre-inspire 3.0, copy it from localappdata to our new map folder
                            File.Copy(oldDir, _UserMapFileName);
                            // Now delete the pre-inspire 3.0 one so that we don't have two copies of this file
                            File.Delete(oldDir);

                            // Copy over correction factor values to new Preferences location
                            CopyFilesToNewMapLocation(MapFolderPreInspire_3_0, "*.md5");
                            CopyFilesToNewMapLocation(MapFolderPreInspire_3_0, "*.wfm");
                        }
                        else
                        {
                            // Now, we'll put the inspire map file into our new localappdata directory
                            using (DataSet origData = new DataSet())
                            {
                                origData.ReadXml(_InspireMapFileName);
                                using (DataSet viewSchema = new DataSet())
                                {
                                    viewSchema.ReadXmlSchema(_InspireMapFileName);
                                    foreach (DataRow catDataRow in origData.Tables["Category"].Rows)
                                    {
                                        DataRow newAudioRow = viewSchema.Tables["Category"].NewRow();
                                        newAudioRow["ID"] = catDataRow["ID"].ToString();
                                        newAudioRow["Type"] = catDataRow["Type"].ToString();
                                        newAudioRow["DisplayName"] = catDataRow["DisplayName"];
                                        viewSchema.Tables["Category"].Rows.Add(newAudioRow);
                                    }
                                    viewSchema.WriteXml(_UserMapFileName, XmlWriteMode.WriteSchema);
                                }
                            }                    
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each file that matches the pattern into MediaMapFolder under the same name. A
        /// missing folder or no matches does nothing, and an existing destination file is skipped
        /// rather than overwritten.
        /// </summary>
        private static void CopyFilesToNewMapLocation(string oldMapDirectory, string searchPattern)
        {
            if (Directory.Exists(oldMapDirectory))
            {
                var files = Directory.GetFiles(oldMapDirectory, searchPattern);

                if ((null != files) && (0 != files.Length))
                {
                    foreach (var file in files)
                    {
                        var fileName = Path.GetFileName(file);
                        var destinationFilePath = Path.Combine(MediaMapFolder, fileName);

                        if (!File.Exists(destinationFilePath))
                        {
                            File.Copy(file, destinationFilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a synthetic category with ID AUDIO_FILES_MGMT_LIST_ALL and type PFS that holds
        /// every loaded audio file sorted by DisplayName. It goes only into the in-memory list,
        /// never into _UserData, so Save never writes it to the map.
        /// </summary>
        private void CreateListAllCategory()
        {
            Category cat = new Category();
            cat.ID = AudioFilesManagementManager.AUDIO_FILES_MGMT_LIST_ALL;
            cat.Type = AudioFilesManagementManager.AUDIO_FILES_MGMT_PFS;
            cat.StringKey = ProFitStringKeys.SOUND_MANAGEMENT_LIST_ALL_CATEGORY.ToString();
            cat.AudioFiles = new List<AudioFile>();

            foreach (AudioFile audio in this.AudioFiles)
            {
                cat.AddAudioFile(audio, false);
            }

            cat.AudioFiles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
            Categories.Add(cat);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made by callers affect later
        /// lookups by ID in this class.
        /// </summary>
        public List<AudioFile> AudioFiles
        {
            get
            {
                return _AudioFiles;
            }
        }

        public List<Category> Categories
        {
            get
            {
                return _Categories;
            }
        }
        /// <summary>
        /// Determines if the specified file has PFS AudioFile entries and removes them.
        /// </summary>
        /// <param name="filename">The map file to act on.</param>
        /// <remarks>The file will be overwritten with a new map file excluding the PFS AudioFile entries.</remarks>
        private void RemoveInspireEntries(string filename)
        {
            // Only the AudioFile table is filtered. Category and MappedFile rows, including
            // mappings that name PFS audio IDs, are written back unchanged.
            using (DataSet data = new DataSet())
            {
                // Get the data
                data.ReadXml(filename);
                List<DataRow> pfsAudioFiles = new List<DataRow>();
                List<string> inspAudioFiles = new List<string>();

                // Catch a file that doesn't have the "AudioFile" table created correctly.
                if (!data.Tables.Contains("AudioFile"))
                {
                    // Raised so that the catch in LoadData rebuilds the user map, the same path
                    // taken for malformed XML.
                    throw new XmlException("AudioFile table doesn't exist.");
                }
                // Rows are only collected here and removed after the loop, because removing rows
                // from the collection being enumerated would break the enumeration.
                foreach (DataRow AudioFile in data.Tables["AudioFile"].Rows)
                {
                    if (AudioFile["Type"].ToString() == AudioFilesManagementManager.AUDIO_FILES_MGMT_PFS)
                    {
                        pfsAudioFiles.Add(AudioFile);
                    }
                    else
                    {
                        inspAudioFiles.Add(AudioFile["ID"].ToString());
                    }
                }

                // Remove the PFS entries from the map data
                foreach (DataRow row in pfsAudioFiles)
                {
                    data.Tables["AudioFile"].Rows.Remove(row);
                }

                // Write the map data back to file
                try{
                    // An UnauthorizedAccessException is swallowed, so a read-only user map is left
                    // as it was and loading continues. Other I/O failures propagate out of
                    // LoadData.
                    data.WriteXml(filename, XmlWriteMode.WriteSchema);
                }
                catch(UnauthorizedAccessException){}
            }
        }

        /// <summary>
        /// Reads one map file, appends its audio files and categories to the shared lists, and
        /// returns the DataSet. LoadData keeps only the user map's result, as _UserData.
        /// </summary>
        private DataSet LoadData(string fileName)
        {
            using (DataSet data = new DataSet())
            {
                data.ReadXml(fileName);

                foreach (DataRow audioEntry in data.Tables["AudioFile"].Rows)
                {
                    AudioFile audio = new AudioFile();
                    audio.ID = audioEntry["ID"].ToString();
                    audio.Type = audioEntry["Type"].ToString();
                    audio.AudioFilePath = audioEntry["AudioPath"].ToString();
                    // An empty DefaultVolume becomes 0. Otherwise it is parsed as an
                    // invariant-culture integer, so a value such as 7.5 throws FormatException.
                    audio.DefaultVolume = string.IsNullOrEmpty(audioEntry["DefaultVolume"].ToString()) ? default(int) : int.Parse(audioEntry["DefaultVolume"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                    // For PFS entries the DisplayName column is stored as StringKey and
                    // DisplayName is left unset. For any other type the column is the display name
                    // itself.
                    if (audio.Type == AudioFilesManagementManager.AUDIO_FILES_MGMT_PFS)
                    {
                        audio.StringKey = audioEntry["DisplayName"].ToString();
                    }
                    else
                    {
                        audio.DisplayName = audioEntry["DisplayName"].ToString();
                    }

                    // Obsolete entries are dropped before the path check. UpdateAudioPathIfNeeded
                    // may change AudioFilePath, and the existence test below uses the updated
                    // path.
                    if (AudioFilesMapHelper.IsObsolete(audio) == false)
                    {
                        // Check to see if the path is valid
                        AudioFilesMapHelper.UpdateAudioPathIfNeeded(audio);

                        // Because the default map loads first, its entry wins over a user map
                        // entry with the same ID.
                        if (_AudioFiles.Exists(a => a.ID == audio.ID) == false)
                        {
                            // Only add the audio files that correspond to a valid audio path
                            if (!audio.IsCustomAudioFile || File.Exists(audio.AudioFilePath))
                            {
                                _AudioFiles.Add(audio);
                            }
                        }
                    }
                }

                // Categories always take their DisplayName column as StringKey, whatever their
                // type, which matches how AddCategory writes them.
                foreach (DataRow category in data.Tables["Category"].Rows)
                {
                    Category cat = new Category();
                    cat.ID = category["ID"].ToString();
                    cat.Type = category["Type"].ToString();
                    cat.StringKey = category["DisplayName"].ToString();
                    cat.AudioFiles = new List<AudioFile>();

                    if (AudioFilesMapHelper.IsObsolete(cat) == false)
                    {
                        // Mapped files come through the Category_MappedFile relation. IDs that are
                        // not in _AudioFiles are skipped silently. Example: a category mapping IDs
                        // a and b where only a was loaded ends up with one file.
                        DataRow[] audioFiles = category.GetChildRows("Category_MappedFile");
                        foreach (DataRow audioFile in audioFiles)
                        {
                            // The lookup covers files from both maps, so a user category can
                            // reference default-map audio.
                            AudioFile file = _AudioFiles.FirstOrDefault(f => f.ID == audioFile["ID"].ToString());
                            if (file != null)
                            {
                                cat.AddAudioFile(file, false);
                            }
                        }

                        // if the category is already in the list, we need to add files to the existing category
                        // otherwise, we need to add the new category
                        if (_Categories.Exists(c => c.ID == cat.ID))
                        {
                            foreach (AudioFile file in cat.AudioFiles)
                            {
                                // The category object from the earlier map is kept, with its Type
                                // and StringKey; only the files are added to it.
                                _Categories.First(c => c.ID == cat.ID).AddAudioFile(file, false);
                            }
                        }
                        else
                        {
                            _Categories.Add(cat);
                        }
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Adds the object to _Categories and its row to _UserData before the loop, because
        /// AddAudioFileToCategory looks up both by ID and maps nothing without the row.
        /// </summary>
        public void AddCategory(Category cat)
        {
            _Categories.Add(cat);

            DataRow category = _UserData.Tables["Category"].NewRow();
            category["ID"] = cat.ID;
            category["Type"] = cat.Type;
            // StringKey is preferred over DisplayName, matching how LoadData reads this column
            // back into StringKey.
            category["DisplayName"] = (null != cat.StringKey) ? cat.StringKey : cat.DisplayName;

            _UserData.Tables["Category"].Rows.Add(category);

            foreach (AudioFile audio in cat.AudioFiles)
            {
                AddAudioFileToCategory(audio, cat);
            }
        }

        /// <summary>
        /// Writes only DisplayName, not StringKey, to the first Category row with the same ID. If
        /// no row matches, nothing changes.
        /// </summary>
        public void UpdateCategory(Category cat)
        {
            int index = 0;
            foreach (DataRow theCat in _UserData.Tables["Category"].Rows)
            {
                if (theCat["ID"].ToString() == cat.ID)
                {
                    theCat["DisplayName"] = cat.DisplayName;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Deletes the first Category row whose ID matches, then removes the object from
        /// _Categories by reference. Deleting a row added since load removes it at once, and a
        /// loaded row is dropped from the file on the next Save.
        /// </summary>
        public void RemoveCategory(Category cat)
        {
            int index = -1;
            int i = 0;
            foreach (DataRow theCat in _UserData.Tables["Category"].Rows)
            {
                if (theCat["ID"].ToString() == cat.ID)
                {
                    index = i;
                    break;
                }
                i++;
            }
            if (index != -1)
            {
                _UserData.Tables["Category"].Rows[index].Delete();
            }
            if (_Categories.Contains(cat))
            {
                _Categories.Remove(cat);
            }
        }

        /// <summary>
        /// Adds an audio file to the specified category.
        /// </summary>
        /// <param name="audioFile">The audio file.</param>
        /// <param name="category">The category.</param>
        public void AddAudioFileToCategory(AudioFile audioFile, Category category)
        {
            // Only add a custom audio file if it isn't in the map yet
            if (audioFile.IsCustomAudioFile)
            {
                // isNewFile is true when a row with this ID already exists, and only then is no
                // AudioFile row written. Files that are not custom never get a row here.
                bool isNewFile = false;

                foreach (DataRow file in _UserData.Tables["AudioFile"].Rows)
                {
                    if (file["ID"].ToString() == audioFile.ID)
                    {
                        isNewFile = true;
                        break;
                    }
                }

                if (isNewFile == false)
                {
                    DataRow audio = _UserData.Tables["AudioFile"].NewRow();
                    audio["ID"] = audioFile.ID;
                    audio["Type"] = audioFile.Type;
                    audio["DisplayName"] = audioFile.DisplayName;
                    audio["AudioPath"] = audioFile.AudioFilePath;
                    // DefaultVolume is stored as an int, the same form LoadData parses back.
                    audio["DefaultVolume"] = audioFile.DefaultVolume;
                    _UserData.Tables["AudioFile"].Rows.Add(audio);
                }
            }

            // Now add the foreign key to the category
            DataRow trueCat = null;
            // Categories without a row, such as the list-all category, are skipped below, leaving
            // both the data and the in-memory category untouched.
            foreach (DataRow cat in _UserData.Tables["Category"].Rows)
            {
                if (cat["ID"].ToString() == category.ID)
                {
                    trueCat = cat;
                    break;
                }
            }

            if (trueCat != null)
            {
                // First throws InvalidOperationException if the row exists but _Categories has no
                // category with this ID.
                Category temp = _Categories.First(c => c.ID == category.ID);
                temp.AddAudioFile(audioFile, false);

                DataRow mappedFile = _UserData.Tables["MappedFile"].NewRow();
                mappedFile["ID"] = audioFile.ID;
                // SetParentRow fills the link through the relation between the two tables, which
                // is how LoadData later finds the mapping with GetChildRows.
                mappedFile.SetParentRow(trueCat);
                _UserData.Tables["MappedFile"].Rows.Add(mappedFile);
            }
        }

        /// <summary>
        /// Deletes an audio file from user map file, based on the audio ID found in the provided audio file.
        /// </summary>
        /// <param name="audio">The audio to delete based on ID</param>
        public void DeleteAudioFile(AudioFile audio)
        {
            // Deletes only the first AudioFile row with the ID. MappedFile rows that name it and
            // the in-memory lists are not touched.
            int index = -1;

            int i = 0;
            foreach (DataRow file in _UserData.Tables["AudioFile"].Rows)
            {
                if (file["ID"].ToString() == audio.ID)
                {
                    index = i;
                    break;
                }
                i++;
            }
            if (index != -1)
            {
                _UserData.Tables["AudioFile"].Rows[index].Delete();
            }
        }

        /// <summary>
        /// Matches on both the file ID and the parent category row's ID, so the same file mapped in
        /// another category is kept. Only the first match is deleted.
        /// </summary>
        public void RemoveAudioFileFromCategory(AudioFile file, Category category)
        {
            int index = -1;

            int i = 0;
            foreach (DataRow m_file in _UserData.Tables["MappedFile"].Rows)
            {
                if (m_file["ID"].ToString() == file.ID && m_file.GetParentRow("Category_MappedFile")["ID"].ToString() == category.ID)
                {
                    index = i;
                    break;
                }
                i++;
            }

            if (index != -1)
            {
                _UserData.Tables["MappedFile"].Rows[index].Delete();
            }
        }

        /// <summary>
        /// Acts only on files that have a row in the user map. The in-memory AudioFile with the
        /// same ID gets Type, path, volume and IsCopy but keeps its DisplayName. The row gets
        /// DisplayName (StringKey first), path and volume, but not Type.
        /// </summary>
        public void UpdateAudioFile(AudioFile audioFile)
        {
            // search for existing file
            DataRow r = null;
            foreach (DataRow file in _UserData.Tables["AudioFile"].Rows)
            {
                if (file["ID"].ToString() == audioFile.ID)
                {
                    r = file;
                    break;
                }
            }

            // update all parts of the files found
            if (r != null)
            {
                AudioFile audio = _AudioFiles.FirstOrDefault(a => a.ID == audioFile.ID);

                // check to see if an entry using the same id was found
                if (audio != null)
                {
                    audio.Type = audioFile.Type;
                    audio.AudioFilePath = audioFile.AudioFilePath;
                    audio.DefaultVolume = audioFile.DefaultVolume;
                    audio.IsCopy = audioFile.IsCopy;
                }

                r["DisplayName"] = (null != audioFile.StringKey) ? audioFile.StringKey : audioFile.DisplayName;
                r["AudioPath"] = audioFile.AudioFilePath;
                r["DefaultVolume"] = audioFile.DefaultVolume;
            }
        }

        /// <summary>
        /// Writes the whole user DataSet with its schema over the user map file. Rows marked
        /// deleted are left out of the written data.
        /// </summary>
        public void Save()
        {
            _UserData.WriteXml(_UserMapFileName, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// The current per-user map folder; the constructor creates it, and migration and copies
        /// target it.
        /// </summary>
        public static string MediaMapFolder
        {
            get
            {
                return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "MediaPlayer_Final");
            }
        }

        /// <summary>
        /// Checked first by CopyOldData when no current user map exists.
        /// </summary>
        public static string MapFolder_4_1
        {
            get
            {
                return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "MediaPlayer_4_1");
            }
        }

        public static string MapFolderPreInspire_4_1
        {
            get
            {
                return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "MediaPlayer");
            }
        }

        /// <summary>
        /// Returns the local application data root itself, so migration from here looks for the map
        /// at the top of that folder.
        /// </summary>
        public static string MapFolderPreInspire_3_0
        {
            get
            {
                return AppPathManager.LocalApplicationDataDirectory;
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so each construction can
        /// call it.
        /// </summary>
        private static void CreateInspireLocalApplicationDataDirectory()
        {
            Directory.CreateDirectory(MediaMapFolder);
        }

        /// <summary>
        /// Has the same effect on _UserData as DeleteAudioFile, marking the first AudioFile row
        /// with the ID as deleted, but it holds the row itself instead of its index.
        /// </summary>
        public void RemoveAudioFile(AudioFile audioFile)
        {
            DataRow file = null;

            foreach(DataRow fileRow in _UserData.Tables["AudioFile"].Rows)
            {
                if (fileRow["ID"].ToString() == audioFile.ID)
                {
                    file = fileRow;
                    break;
                }
            }
            if (file != null)
            {
                file.Delete();
            }
        }
    }
}
