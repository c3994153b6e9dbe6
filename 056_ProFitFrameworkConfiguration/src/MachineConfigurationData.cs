/*
 * A lazily created singleton keeps per-machine data (saved programmers and a window-placement
 * string) in a DataSet persisted with its schema as MachineData.xml in the per-user data folder.
 * The constructor loads the file and adds any missing tables, or creates the file when it is
 * absent. On a load error it copies the file to .bak and writes a fresh one. Every setter writes
 * the whole DataSet back to disk at once. Programmer data is stored as Base64 of its UTF-8 bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using ProFit.Framework.Components;

namespace ProFit.Framework.Configuration
{
    public class MachineConfigurationData : IMachineConfigurationData
    {
        /// <summary>
        /// Tables that SyncDataTables guarantees; AddTable needs a matching case for each name
        /// listed here.
        /// </summary>
        private IList _tableNames = new ArrayList(5);

        private DataSet _dataset;
        private readonly string _configFilePath;

        private List<ISavedProgrammer> _savedProgrammers;

        /// <summary>
        /// Starts true so the first read builds the list from the DataSet.
        /// </summary>
        private bool _isSavedProgrammersListDirty = true;

        private static MachineConfigurationData _instance;

        /// <summary>
        /// Private so all access goes through Instance.
        /// </summary>
        private MachineConfigurationData()
        {
            _tableNames.Add("SavedProgrammers");
            _tableNames.Add("WindowPlacement");

            // Declared outside the try so the catch can tell whether the folder was resolved; if
            // resolving threw, no recovery file is written and _dataset stays null.
            string ProductNamePath = null;

            try
            {
                ProductNamePath = AppPathManager.LocalApplicationDataDirectory;
                _configFilePath = Path.Combine(ProductNamePath, @"MachineData.xml");

                if (File.Exists(_configFilePath))
                {
                    // The file should rarely be marked ReadOnly, but go ahead and normalize the file
                    // in case the user messed with it.  This prevents the app from crashing or being
                    // unable to save anything.
                    File.SetAttributes(_configFilePath, FileAttributes.Normal);

                    _dataset = new DataSet();
                    _dataset.ReadXml(_configFilePath);
                    // An older file lacking a table gets it added and is rewritten immediately.
                    SyncDataTables(_dataset);
                }
                else
                {
                    RecreateFile(ProductNamePath, createBackup: false);
                    // Set only when no file existed; a corrupt file recreated in the catch does
                    // not count as a first launch.
                    FirstLaunchOfApplication = true;
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1);

                    
                if(ProductNamePath != null)
                {
                    // Backs up the unreadable file, then replaces the in-memory data and the file
                    // with empty tables.
                    RecreateFile(ProductNamePath, createBackup: true);
                }
                ex.ToString();
            }
        }

        private void RecreateFile(string ProductNamePath, bool createBackup)
        {
            // Creates the folder first so the WriteXml calls below can create the file.
            Directory.CreateDirectory(ProductNamePath);

            try
            {
                // Sometimes we fail to delete a corrupt file, so the intention of this
                // Flag is to attempt a copy when we are about to recreate the file.
                // (Since this is a smaller and less important file, I do not
                // bother with putting a try-catch specifically around file deletions.
                if (createBackup && File.Exists(this._configFilePath))
                {
                    // Overwrites any older .bak, so only the most recent bad copy is kept.
                    File.Copy(this._configFilePath, _configFilePath + ".bak", true);
                }
            }
            catch
            {
                BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1);
            }            

            // If we made it here even though a file exists, it means that the file is corrupt.
            // Blow it away
            _dataset = CreateDataSet();
            SyncDataTables(_dataset);
            // WriteSchema stores column types, so IsSelected reads back as a bool on the next
            // ReadXml.
            _dataset.WriteXml(_configFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// AddTable calls this only for WindowPlacement, giving that table the single row the
        /// single-value accessors read and write at index 0.
        /// </summary>
        private void SetInitialData(DataSet ds, string tableName)
        {
            switch (tableName)
            {
                case "SavedProgrammers":
                    {
                        DataRow newRow = ds.Tables["SavedProgrammers"].NewRow();
                        ds.Tables["SavedProgrammers"].Rows.Add(newRow);
                        break;
                    }

                case "WindowPlacement":
                    {
                        DataRow newRow = ds.Tables["WindowPlacement"].NewRow();
                        ds.Tables["WindowPlacement"].Rows.Add(newRow);
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds any missing tables and rewrites the file only when something was added, so loading
        /// a complete file does not touch the disk.
        /// </summary>
        private void SyncDataTables(DataSet ds)
        {
            bool changedFile = false;

            foreach (string tableName in _tableNames)
            {
                if (!ds.Tables.Contains(tableName))
                {
                    AddTable(ds, tableName);
                    changedFile = true;
                }
            }

            if (changedFile)
            {
                ds.WriteXml(_configFilePath, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Element mapping writes each column as a child element instead of an XML attribute.
        /// </summary>
        private void AddTable(DataSet ds, string tableName)
        {
            switch (tableName)
            {
                case "SavedProgrammers":
                    {
                        DataTable t = new DataTable("SavedProgrammers");
                        t.Columns.Add("SerializedData", typeof(String)).ColumnMapping = MappingType.Element;
                        t.Columns.Add("ProgrammerType", typeof(String)).ColumnMapping = MappingType.Element;
                        t.Columns.Add("IsSelected", typeof(bool)).ColumnMapping = MappingType.Element;
                        ds.Tables.Add(t);
                        break;
                    }

                case "WindowPlacement":
                    {
                        DataTable t = new DataTable("WindowPlacement");
                        t.Columns.Add("Value", typeof(String)).ColumnMapping = MappingType.Element;
                        ds.Tables.Add(t);

                        SetInitialData(ds, tableName);
                        break;
                    }
            }
        }

        /// <summary>
        /// Because every table is missing from the new set, SyncDataTables also writes it to
        /// _configFilePath at once.
        /// </summary>
        private DataSet CreateDataSet()
        {
            DataSet ds = new DataSet("MachineData");
            SyncDataTables(ds);
            return ds;
        }

        public bool FirstLaunchOfApplication { get; private set; }

        /// <summary>
        /// The getter returns the cached list, so changing it in place is not saved; assign a list
        /// to persist it.
        /// </summary>
        public List<ISavedProgrammer> SavedProgrammers
        {
            get
            {
                if (_isSavedProgrammersListDirty)
                {
                    _savedProgrammers = new List<ISavedProgrammer>();

                    if (_dataset != null)
                    { 
                        if (_dataset.Tables.Contains("SavedProgrammers"))
                        {
                            foreach (DataRow r in _dataset.Tables["SavedProgrammers"].Rows)
                            {
                                // Convert.ToString turns a DBNull cell into an empty string, which
                                // decodes to an empty string.
                                string serializedDataBase64 = Convert.ToString(r["SerializedData"], CultureInfo.InvariantCulture);
                                string programmerType = Convert.ToString(r["ProgrammerType"], CultureInfo.InvariantCulture);
                                bool isSelected = Convert.ToBoolean(r["IsSelected"], CultureInfo.InvariantCulture);

                                _savedProgrammers.Add(new SavedProgrammer(ConvertFromBase64(serializedDataBase64), programmerType, isSelected));
                            }
                        }
                    } 
                    
                    _isSavedProgrammersListDirty = false;
                }

                return _savedProgrammers;
            }

            set
            {
                // Replaces all rows, saves the file and marks the list dirty so the next read
                // builds fresh objects from the table; requires a loaded DataSet.
                DataTable dt = _dataset.Tables["SavedProgrammers"];
                dt.Rows.Clear();

                foreach (ISavedProgrammer savedProgrammer in value)
                {
                    // The array order must match the column order: SerializedData, ProgrammerType,
                    // IsSelected.
                    dt.Rows.Add(new object[] {ConvertToBase64(savedProgrammer.SerializedData), savedProgrammer.ProgrammerType, savedProgrammer.IsSelected});
                }

                _dataset.WriteXml(_configFilePath, XmlWriteMode.WriteSchema);

                _isSavedProgrammersListDirty = true;
            }
        }

        static public IMachineConfigurationData Instance
        {
            get
            {
                // The first access runs the constructor, which reads or creates the file.
                if (_instance == null)
                {
                    _instance = new MachineConfigurationData();
                }

                return _instance;
            }
        }

        public string WindowPlacement
        {
            get
            {
                return GetValueForSingleValueTable("WindowPlacement");
            }
            set
            {
                SetValueForSingleValueTable("WindowPlacement", value);
            }
        }

        /// <summary>
        /// Converts a string to its UTF-8 base-64 encoded equivalent.
        /// </summary>
        /// <param name="input">a string to be encoded.</param>
        /// <returns>A base64 encoded version of the input.</returns>
        private string ConvertToBase64(string input)
        {
            // For example, "é" becomes UTF-8 bytes C3 A9 and then "w6k=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// Converts a UTF8 base-64 encoded string to its actual (not encoded) equivalent.
        /// </summary>
        /// <param name="input">a base-64 encoded string.</param>
        /// <returns>The decoded version of the input.</returns>
        private string ConvertFromBase64(string input)
        {
            byte[] bytes = Convert.FromBase64String(input);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Reads the Value column of the table's first row; returns an empty string when no DataSet
        /// or table exists, and a DBNull cell also becomes an empty string.
        /// </summary>
        private string GetValueForSingleValueTable(string tableName)
        {
            if (_dataset != null)
            {
                if (_dataset.Tables.Contains(tableName))
                {
                    return Convert.ToString(_dataset.Tables[tableName].Rows[0]["Value"], CultureInfo.InvariantCulture);
                }
            }
            return string.Empty;
        }

        private void SetValueForSingleValueTable(string tableName, string value)
        {
            // Nothing is saved when no DataSet was loaded; otherwise the file is rewritten on
            // every set.
            if(_dataset != null)
            {
                _dataset.Tables[tableName].Rows[0]["Value"] = value;
                _dataset.WriteXml(_configFilePath, XmlWriteMode.WriteSchema);
            }
        }
    }
}
