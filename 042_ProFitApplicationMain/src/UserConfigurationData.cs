/*
 * Keeps a single user setting, whether the media player has been initialized, in an XML file under
 * the local application data folder, in a subfolder per manufacturer and product name. The lazily
 * created singleton loads the file when it exists; otherwise it creates the folder and writes a
 * new file whose single row holds true. The property reads row 0 of the table and writes the whole
 * dataset back to the file on each set.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace ProFit.Application.Main
{
    public class UserConfigurationData
    {
        protected DataSet ds = null;
        protected string ConfigFilePath = null;

        static UserConfigurationData _Instance = null;

        private UserConfigurationData()
        {
            try
            {
                string appDataDirectory = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PFSVersionManager.Instance.Manufacturer), PFSVersionManager.Instance.ProductName);
                ConfigFilePath = System.IO.Path.Combine(appDataDirectory, "Zenrovio.PFS.UserData.xml");
                if (File.Exists(ConfigFilePath))
                {
                    // Clearing attributes such as read-only lets the later WriteXml calls in the
                    // setter overwrite this file.
                    File.SetAttributes(ConfigFilePath, FileAttributes.Normal);
                    ds = new DataSet();
                    ds.ReadXml(ConfigFilePath);
                }
                else
                {
                    Directory.CreateDirectory(appDataDirectory);
                    ds = CreateDataSet();
                    // The new file starts with true, so a first run reads MediaPlayerInitialized
                    // as true.
                    DataRow mDataRow = ds.Tables["MediaPlayerInitialized"].NewRow();
                    mDataRow["Value"] = true;
                    ds.Tables["MediaPlayerInitialized"].Rows.Add(mDataRow);
                    // The schema is written inline with the data, so a later ReadXml restores the
                    // bool column and its attribute mapping instead of inferring them.
                    ds.WriteXml(ConfigFilePath, XmlWriteMode.WriteSchema);
                }
            }
            catch (System.Exception ex)
            {
                // A failure is logged and not rethrown, so Instance still returns an object, and
                // ds holds whatever was assigned before the failure.
                BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1, ex.ToString(), null);
                ex.ToString();
            }
        }

        private DataSet CreateDataSet()
        {
            DataSet result = new DataSet("UserData");

            DataTable mDataTable = new DataTable("MediaPlayerInitialized");
            mDataTable.Columns.Add("Value", typeof(bool)).ColumnMapping = MappingType.Attribute;
            result.Tables.Add(mDataTable);

            return result;
        }

        #region Public Accessors

        public static UserConfigurationData Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new UserConfigurationData();
                }

                return _Instance;
            }
        }

        public bool MediaPlayerInitialized
        {
            get
            {
                // Converting with the invariant culture accepts the value whether the row holds a
                // bool or text read from XML.
                return Convert.ToBoolean(ds.Tables["MediaPlayerInitialized"].Rows[0]["Value"], CultureInfo.InvariantCulture);
            }
            set
            {
                ds.Tables["MediaPlayerInitialized"].Rows[0]["Value"] = value;
                // Each set rewrites the entire file at once, schema included.
                ds.WriteXml(ConfigFilePath, XmlWriteMode.WriteSchema);
            }
        }

        #endregion
    }
}
