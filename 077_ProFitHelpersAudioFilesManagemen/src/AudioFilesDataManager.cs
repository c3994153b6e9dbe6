/*
 * Builds the in-memory lists of audio files and categories from two XML maps read through DataSet:
 * a default map from the application's media-map directory and a per-user map under local
 * application data. Both file names embed the target audience and locale from general preferences.
 * LoadData must run before anything else, because it prepares the user map, loads both maps, keeps
 * the user map's DataSet in _UserData and appends a "List All" category. The add, update and
 * remove methods then edit the in-memory lists and/or _UserData by ID, and changes reach disk only
 * when Save is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Helpers.AudioFilesManagementLogicCore
{
    public class AudioFilesDataManager
    {
        /// <summary>
        /// DataSet of the user map; it is null until LoadData runs, and every edit method and Save
        /// dereference it.
        /// </summary>
        DataSet _UserData;

        string _MapLocalName;
        string _UserMapFileName;
        string _InspireMapFileName;

        /// <summary>
        /// Entries from both maps; the default map is read first, so its entry wins when an ID
        /// appears in both.
        /// </summary>
        List<AudioFile> _AudioFiles = new List<AudioFile>();
        List<Category> _Categories = new List<Category>();

        /// <summary>
        /// Set only while reading the default map.
        /// </summary>
        AudioLocale _Locale;

        /// <summary>
        /// With target audience A and locale L, the map file name becomes "AudioFilesMap.A.L.xml".
        /// </summary>
        public AudioFilesDataManager()
        {
            GeneralTabUserPreferencesFacade _UserPrefs = new GeneralTabUserPreferencesFacade();
            CreateInspireLocalApplicationDataDirectory();
            _MapLocalName = String.Format(CultureInfo.InvariantCulture,
                                                     "AudioFilesMap.{0}.{1}.xml",
                                                    _UserPrefs.TargetAudience,
                                                    _UserPrefs.Locale);

            // The user and default paths share the same file name and differ only in folder.
            _UserMapFileName = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", MediaMapFolder, Path.DirectorySeparatorChar, _MapLocalName);
            _InspireMapFileName = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", AppPathManager.DefaultMediaMapDirectory, Path.DirectorySeparatorChar, _MapLocalName);
        }

        /// <summary>
        /// The steps run in a fixed order: the user map is migrated or seeded, the default map is
        /// loaded, "PFS" rows are stripped from the user map, the user map is loaded, and finally
        /// the "List All" category is built.
        /// </summary>
        public void LoadData()
        {
            // Runs first so that a user map exists before it is read below.
            CopyOldData();

            // Default Map
            LoadData(_InspireMapFileName, false);

            // User Map
            // Remove Inspire entires in case they exist due to legacy issues
            try
            {
                // An XmlException is raised either by ReadXml on malformed XML or by
                // RemoveInspireEntries when the AudioFile table is absent; in both cases the user
                // map is replaced by a map holding only categories.
                RemoveInspireEntries(_UserMapFileName);
            }
            catch (XmlException)
            {
                RecreateMediaFile();
            }

            // User entries whose IDs the default map already supplied are skipped, and user
            // categories with an existing ID merge their files into that category.
            _UserData = LoadData(_UserMapFileName, true);

            // Built last so it sees the files from both maps.
            CreateListAllCategory();
        }

        /// <summary>
        /// Overwrites the user map with the default map's schema and copies of its Category rows
        /// (ID, Type, DisplayName) only, leaving no audio files or mappings.
        /// </summary>
        private void RecreateMediaFile()
        {
            DataSet defaultSet = new DataSet();
            defaultSet.ReadXml(_InspireMapFileName);

            DataSet newSet = new DataSet();
            // ReadXmlSchema yields empty tables with the default structure, so the new rows fit
            // and the schema written out matches.
            newSet.ReadXmlSchema(_InspireMapFileName);

            foreach (DataRow defaultCatRow in defaultSet.Tables["Category"].Rows)
            {
                DataRow newCatRow = newSet.Tables["Category"].NewRow();

                newCatRow["ID"] = defaultCatRow["ID"].ToString();
                newCatRow["Type"] = defaultCatRow["Type"].ToString();
                newCatRow["DisplayName"] = defaultCatRow["DisplayName"];

                newSet.Tables["Category"].Rows.Add(newCatRow);
            }

            newSet.WriteXml(_UserMapFileName, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Runs only when no user map exists yet. It checks three older locations in order,
        /// MapFolder_4_1, MapFolderPreInspire_4_1 and MapFolderPreInspire_3_0, and moves the first
        /// map it finds. If none exists, it seeds a category-only map from the default map.
        /// </summary>
        private void CopyOldData()
        {
            if (File.Exists(_UserMapFileName) == false)
            {
                string OldMapLocation_4_1 = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", MapFolder_4_1, Path.DirectorySeparatorChar, _MapLocalName);
                if (File.Exists(OldMapLocation_4_1))
                {
                    // Copy followed by Delete acts as a move; if the copy throws, the old file is
                    // not deleted.
                    File.Copy(OldMapLocation_4_1, _UserMapFileName);
                    File.Delete(OldMapLocation_4_1);

                    // The .md5 and .wfm files are copied, not moved, into MediaMapFolder.
                    CopyFilesToNewMapLocation(MapFolder_4_1, "*.md5");
                    CopyFilesToNewMapLocation(MapFolder_4_1, "*.wfm");
                }
                else
                {
                    string OldMapLocation_preInspire_4_1 = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", MapFolderPreInspire_4_1, Path.DirectorySeparatorChar, _MapLocalName);
                    if (File.Exists(OldMapLocation_preInspire_4_1))
                    {
                        File.Copy(OldMapLocation_preInspire_4_1, _UserMapFileName);
                        File.Delete(OldMapLocation_preInspire_4_1);

                        CopyFilesToNewMapLocation(MapFolderPreInspire_4_1, "*.md5");
                        CopyFilesToNewMapLocation(MapFolderPreInspire_4_1, "*.wfm");
                    }
                    else
                    {
                        string OldMapLocation_preInspire_3_0 = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", MapFolderPreInspire_3_0, Path.DirectorySeparatorChar, _MapLocalName);
                        if (File.Exists(OldMapLocation_preInspire_3_0))
                        {
                            File.Copy(OldMapLocation_preInspire_3_0, _UserMapFileName);
                            File.Delete(OldMapLocation_preInspire_3_0);

                            CopyFilesToNewMapLocation(MapFolderPreInspire_3_0, "*.md5");
                            CopyFilesToNewMapLocation(MapFolderPreInspire_3_0, "*.wfm");
                        }
                        else
                        {
                            // Same seeding as RecreateMediaFile.
                            DataSet defaultSet = new DataSet();
                            defaultSet.ReadXml(_InspireMapFileName);

                            DataSet newSet = new DataSet();
                            newSet.ReadXmlSchema(_InspireMapFileName);

                            foreach (DataRow defaultCatRow in defaultSet.Tables["Category"].Rows)
                            {
                                DataRow newCatRow = newSet.Tables["Category"].NewRow();

                                newCatRow["ID"] = defaultCatRow["ID"].ToString();
                                newCatRow["Type"] = defaultCatRow["Type"].ToString();
                                newCatRow["DisplayName"] = defaultCatRow["DisplayName"];

                                newSet.Tables["Category"].Rows.Add(newCatRow);
                            }

                            newSet.WriteXml(_UserMapFileName, XmlWriteMode.WriteSchema);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Existing files in MediaMapFolder are never overwritten, and the source files stay where
        /// they are.
        /// </summary>
        private static void CopyFilesToNewMapLocation(string oldMapDirectory, string searchPattern)
        {
            if (Directory.Exists(oldMapDirectory))
            {
                string[] files = Directory.GetFiles(oldMapDirectory, searchPattern);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        string NewFileName = Path.Combine(MediaMapFolder, Path.GetFileName(file));
                        if (!File.Exists(NewFileName))
                        {
                            File.Copy(file, NewFileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MediaMapFolder is the current user-map folder; the properties after it are the older
        /// locations probed by CopyOldData, the last being the local data root itself.
        /// </summary>
        public static string MediaMapFolder
        {
            get
            {
                return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "MediaPlayer_Final");
            }
        }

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

        public static string MapFolderPreInspire_3_0
        {
            get
            {
                return AppPathManager.LocalApplicationDataDirectory;
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists; it runs in the constructor so later
        /// copies and writes have a target.
        /// </summary>
        private static void CreateInspireLocalApplicationDataDirectory()
        {
            Directory.CreateDirectory(MediaMapFolder);
        }

        /// <summary>
        /// Adds a synthetic category with ID "List All" holding every loaded file, sorted by
        /// DisplayName. It goes only into Categories, not into _UserData, so Save never writes it.
        /// </summary>
        private void CreateListAllCategory()
        {
            Category listAllCat = new Category()
            {
                ID = "List All",
                Type = "PFS",
                StringKey = ProFitStringEnums.ProFitStringKeys.MediaPlayer_AudioFilesManagement_ListAll.ToString(),
                AudioFiles = new List<AudioFile>()
            };
            foreach (AudioFile file in this.AudioFiles)
            {
                listAllCat.AddAudioFile(file, false);
            }
            listAllCat.AudioFiles.Sort((AudioFile a, AudioFile b) => a.DisplayName.CompareTo(b.DisplayName));
            Categories.Add(listAllCat);
        }


        /// <summary>
        /// Returns the live list; changes made through it bypass _UserData.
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

        public AudioLocale Locale
        {
            get
            {
                return _Locale;
            }
        }

        /// <summary>
        /// Reads the map, throws XmlException if it has no AudioFile table, drops every row whose
        /// Type is "PFS" and writes the file back with its schema.
        /// </summary>
        void RemoveInspireEntries(string filename)
        {
            DataSet systemData = new DataSet();
            systemData.ReadXml(filename);

            List<DataRow> systemFiles = new List<DataRow>();
            List<string> systemFileIDs = new List<string>();
            if (!systemData.Tables.Contains("AudioFile"))
            {
                throw new XmlException("AudioFile table doesn't exist.");
            }
            foreach (DataRow row in systemData.Tables["AudioFile"].Rows)
            {
                if (row["Type"].ToString() == "PFS")
                {
                    systemFiles.Add(row);
                }
                else
                {
                    systemFileIDs.Add(row["ID"].ToString());
                }
            }

            // Rows are removed in a second pass because changing Rows while enumerating it throws.
            foreach (DataRow row in systemFiles)
            {
                systemData.Tables["AudioFile"].Rows.Remove(row);
            }

            // If the write is denied, the "PFS" rows stay on disk; LoadData then reads them again,
            // and any whose ID the default map already supplied are skipped as duplicates.
            try
            {
                systemData.WriteXml(filename, XmlWriteMode.WriteSchema);
            }
            catch (System.UnauthorizedAccessException)
            {
                /* Don't write if can't */
            }
        }

        /// <summary>
        /// Turns one map file into AudioFile and Category objects and returns the DataSet it read.
        /// When isCustomData is false, it also reads the locale row from that file.
        /// </summary>
        DataSet LoadData(string fileName, bool isCustomData)
        {
            DataSet xmlFile = new DataSet();
            xmlFile.ReadXml(fileName);

            if (!isCustomData)
            {
                // This loads the locale for the Default file
                string HLSLocale = "en";
                // Both locales stay "en" when there is no AudioLocale table or no row with ID
                // "Default"; if several rows match, the last one wins.
                string MediaPlayerLocale = "en";

                const string defaultLocaleKey = "Default";

                DataTable localeTable = xmlFile.Tables["AudioLocale"];
                if (localeTable != null)
                {
                    foreach (DataRow row in localeTable.Rows)
                    {
                        if (row["ID"].ToString() == defaultLocaleKey)
                        {
                            HLSLocale = row["HLSLocale"].ToString();
                            MediaPlayerLocale = row["MediaPlayerLocale"].ToString();
                        }
                    }
                }

                _Locale = new AudioLocale(defaultLocaleKey, HLSLocale, MediaPlayerLocale);
            }

            foreach (DataRow row in xmlFile.Tables["AudioFile"].Rows)
            {
                // An empty DefaultVolume becomes 0; any other value is parsed as an
                // invariant-culture integer, and a non-integer throws FormatException.
                AudioFile audio = new AudioFile()
                {
                    ID = row["ID"].ToString(),
                    Type = row["Type"].ToString(),
                    AudioFilePath = row["AudioPath"].ToString(),
                    DefaultVolume = string.IsNullOrEmpty(row["DefaultVolume"].ToString()) ? 0 : int.Parse(row["DefaultVolume"].ToString(), CultureInfo.InvariantCulture)
                };

                // For "PFS" rows the DisplayName column holds a string key, translated through the
                // StringKey setter; other rows use it as a literal name.
                if (audio.Type == "PFS")
                {
                    audio.StringKey = row["DisplayName"].ToString();
                }
                else
                {
                    audio.DisplayName = row["DisplayName"].ToString();
                }

                if (audio.ID.Equals("SoundPointStimulus"))
                {
                    continue;
                }
                // The first entry loaded with a given ID wins.
                if (_AudioFiles.Exists(a => a.ID == audio.ID))
                {
                    continue;
                }
                // Custom entries whose file is missing on disk are dropped; "PFS" entries that
                // have a key are kept without a file check.
                if (audio.IsCustomAudioFile && !File.Exists(audio.AudioFilePath))
                {
                    continue;
                }

                _AudioFiles.Add(audio);
            }

            foreach (DataRow row in xmlFile.Tables["Category"].Rows)
            {
                Category cat = new Category()
                {
                    ID = row["ID"].ToString(),
                    Type = row["Type"].ToString(),
                    StringKey = row["DisplayName"].ToString(),
                    AudioFiles = new List<AudioFile>()
                };

                if (cat.ID.Equals("SoundPoint"))
                {
                    continue;
                }

                // Child rows of the "Category_MappedFile" relation carry file IDs; IDs that match
                // no loaded entry, including those skipped above, are silently ignored.
                DataRow[] files = row.GetChildRows("Category_MappedFile");
                foreach (DataRow child in files)
                {
                    AudioFile audio = _AudioFiles.FirstOrDefault(f => f.ID == child["ID"].ToString());
                    if (audio != null)
                    {
                        cat.AddAudioFile(audio, false);
                    }
                }
                // A category ID that is already loaded is merged: its files go into the existing
                // category and this new object is discarded.
                if (_Categories.Exists(c => c.ID == cat.ID))
                {
                    foreach (AudioFile audio in cat.AudioFiles)
                    {
                        Category category = _Categories.First(c => c.ID == cat.ID);
                        category.AddAudioFile(audio, false);
                    }

                    continue;
                }

                _Categories.Add(cat);
            }

            return xmlFile;
        }

        /// <summary>
        /// Adds the category to the list and as a row in the user map, then maps each of its files
        /// through AddAudioFileToCategory, which finds this new row as the parent.
        /// </summary>
        public void AddCategory(Category cat)
        {
            _Categories.Add(cat);
            DataRow categoryRow = _UserData.Tables["Category"].NewRow();
            categoryRow["ID"] = cat.ID;
            categoryRow["Type"] = cat.Type;
            // The string key is stored in preference to the name, mirroring LoadData, which reads
            // this column back into StringKey.
            categoryRow["DisplayName"] = cat.StringKey ?? cat.DisplayName;
            _UserData.Tables["Category"].Rows.Add(categoryRow);

            foreach (AudioFile audio in cat.AudioFiles)
            {
                AddAudioFileToCategory(audio, cat);
            }
        }

        /// <summary>
        /// Only the DisplayName column of the first row with a matching ID changes; the in-memory
        /// Category is left as is, and an unknown ID does nothing.
        /// </summary>
        public void UpdateCategory(Category cat)
        {
            int i = 0;
            foreach (DataRow row in _UserData.Tables["Category"].Rows)
            {
                if (row["ID"].ToString() == cat.ID)
                {
                    row["DisplayName"] = cat.DisplayName;
                    break;
                }
                i++;
            }
        }

        /// <summary>
        /// Marks the first matching Category row as deleted, then removes the object from the list,
        /// matched through List.Contains, which uses Category's Equals.
        /// </summary>
        public void RemoveCategory(Category cat)
        {
            int index = -1;
            int i = 0;
            foreach (DataRow row in _UserData.Tables["Category"].Rows)
            {
                if (row["ID"].ToString() == cat.ID)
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
        /// Custom files get an AudioFile row in the user map if their ID is not there yet; "PFS"
        /// files get none. The mapping is added only when the category has a row in the user map,
        /// but the file row may already have been written before that check.
        /// </summary>
        public void AddAudioFileToCategory(AudioFile audioFile, Category category)
        {
            if (audioFile.IsCustomAudioFile)
            {
                bool found = false;
                foreach (DataRow row in _UserData.Tables["AudioFile"].Rows)
                {
                    if (row["ID"].ToString() == audioFile.ID)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    DataRow fileRow = _UserData.Tables["AudioFile"].NewRow();

                    fileRow["ID"] = audioFile.ID;
                    fileRow["Type"] = audioFile.Type;
                    fileRow["DisplayName"] = audioFile.DisplayName;
                    fileRow["AudioPath"] = audioFile.AudioFilePath;
                    fileRow["DefaultVolume"] = audioFile.DefaultVolume;

                    _UserData.Tables["AudioFile"].Rows.Add(fileRow);
                }
            }

            DataRow parent = null;
            foreach (DataRow row in _UserData.Tables["Category"].Rows)
            {
                if (row["ID"].ToString() == category.ID)
                {
                    parent = row;
                    break;
                }
            }

            if (parent != null)
            {
                // First throws InvalidOperationException if the list holds no category with this
                // ID, even though the DataSet row exists.
                Category cat = _Categories.First(c => c.ID == category.ID);
                cat.AddAudioFile(audioFile, false);

                DataRow mappedFileRow = _UserData.Tables["MappedFile"].NewRow();

                mappedFileRow["ID"] = audioFile.ID;
                // SetParentRow fills the relation's key, and that key is what GetChildRows reads
                // on the next load.
                mappedFileRow.SetParentRow(parent);

                _UserData.Tables["MappedFile"].Rows.Add(mappedFileRow);
            }
        }

        /// <summary>
        /// Marks the first AudioFile row with this ID as deleted; _AudioFiles, the categories and
        /// any MappedFile rows are not touched.
        /// </summary>
        public void DeleteAudioFile(AudioFile audio)
        {
            int index = -1;
            int i = 0;
            foreach (DataRow row in _UserData.Tables["AudioFile"].Rows)
            {
                if (row["ID"].ToString() == audio.ID)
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
        /// Matches on both the file ID and the parent category's ID, then marks that mapping row as
        /// deleted; the in-memory category is unchanged.
        /// </summary>
        public void RemoveAudioFileFromCategory(AudioFile file, Category category)
        {
            int index = -1;
            int i = 0;
            foreach (DataRow row in _UserData.Tables["MappedFile"].Rows)
            {
                if (row["ID"].ToString() == file.ID && row.GetParentRow("Category_MappedFile")["ID"].ToString() == category.ID)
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
        /// Acts only when the user map holds a row for this ID. It copies Type, path, volume and
        /// IsCopy onto the loaded instance, but not its names. In the row it updates DisplayName
        /// (the key if one is set), AudioPath and DefaultVolume, but not Type.
        /// </summary>
        public void UpdateAudioFile(AudioFile audioFile)
        {
            DataRow row = null;
            foreach (DataRow r in _UserData.Tables["AudioFile"].Rows)
            {
                if (r["ID"].ToString() == audioFile.ID)
                {
                    row = r;
                    break;
                }
            }

            if (row != null)
            {
                AudioFile f = _AudioFiles.FirstOrDefault(a => a.ID == audioFile.ID);
                if (f != null)
                {
                    f.Type = audioFile.Type;
                    f.AudioFilePath = audioFile.AudioFilePath;
                    f.DefaultVolume = audioFile.DefaultVolume;
                    f.IsCopy = audioFile.IsCopy;
                }
                row["DisplayName"] = audioFile.StringKey ?? audioFile.DisplayName;
                row["AudioPath"] = audioFile.AudioFilePath;
                row["DefaultVolume"] = audioFile.DefaultVolume;
            }
        }

        /// <summary>
        /// Writes the whole user DataSet with its schema, so the next ReadXml restores the table
        /// structure and the Category_MappedFile relation.
        /// </summary>
        public void Save()
        {
            _UserData.WriteXml(_UserMapFileName, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Marks the first AudioFile row with this ID as deleted, the same way DeleteAudioFile
        /// does; the in-memory lists are not changed.
        /// </summary>
        public void RemoveAudioFile(AudioFile audioFile)
        {
            DataRow row = null;
            foreach (DataRow r in _UserData.Tables["AudioFile"].Rows)
            {
                if (r["ID"].ToString() == audioFile.ID)
                {
                    row = r;
                    break;
                }
            }

            if (row != null)
            {
                row.Delete();
            }
        }
    }
}
